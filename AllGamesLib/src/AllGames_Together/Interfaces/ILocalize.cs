using System.Globalization;

namespace AllGames_Together.Interfaces
{
    /// <summary>
    /// This interface is implemented by the iOS, Android and WindowsPhone 
    /// platforms in order to change the languages successfully.
    /// </summary>
    public interface ILocalize
    {

        /// <summary>
        /// Gets the current culture information
        /// </summary>
        /// <returns> The current culture information </returns>
        CultureInfo GetCurrentCultureInfo();


        /// <summary>
        /// Sets the locale for current thread.
        /// </summary>
        /// <param name="ci"> The chosen culture information </param>
        void SetLocale(CultureInfo ci);
    }
}
