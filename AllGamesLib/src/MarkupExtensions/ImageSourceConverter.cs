using System;
using System.Globalization;
using System.Reflection;
using Xamarin.Forms;

namespace AllGamesLib.MarkupExtensions
{
    /// <summary>
    /// This class converts a string to a Xamarin.Forms.ImageSource object.
    /// </summary>
    public class ImageSourceConverter : IValueConverter
    {
        /// <summary>
        /// Converts a string to a Xamarin.Forms.ImageSource object.
        /// </summary>
        /// <param name="value">The name of the resource file</param>
        /// <param name="targetType">The expected value type, which is not used here because it is always ImageSource</param>
        /// <param name="parameter">An unused object</param>
        /// <param name="culture">An unused value</param>
        /// <returns>The corresponding ImageSource</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string or null values give a null ImageSource, so the bound image stays empty
            // instead of throwing.
            string file = value as string;
            if (file == null)
                return null;
            // The file name must include its extension and any subfolder dots, e.g. "board.png"
            // becomes "AllGamesLib.Images.board.png".
            string fullName = "AllGamesLib.Images."+file;
            // Embedded resources are looked up in this library's assembly, not the calling
            // platform project.
            var assembly = typeof(ImageSourceConverter).GetTypeInfo().Assembly;
            return ImageSource.FromResource(fullName, assembly);
        }

        /// <summary>
        /// Convert back
        /// </summary>
        /// <param name="value">An unused value</param>
        /// <param name="targetType">An unused value</param>
        /// <param name="parameter">An unused value</param>
        /// <param name="culture">An unused value</param>
        /// <returns>Nothing</returns>
        /// <exception cref="NotImplementedException"> Thrown when this method is called, because it's not used</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
