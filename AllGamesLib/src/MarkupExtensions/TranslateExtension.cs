using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using AllGames_Together.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AllGamesLib.MarkupExtensions
{
    /// <summary>
    /// This class is used to simplify the internationalization (i18n) process of the app
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        /// <summary>
        /// The current culture of the device, used to look up the translations
        /// </summary>
        private readonly CultureInfo ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();

        /// <summary>
        /// Constructor for the MarkupExtension
        /// </summary>
        public TranslateExtension()
        {

        }

        /// <summary>
        /// String shown
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Provides the translated text
        /// </summary>
        /// <param name="serviceProvider"> An unused serviceProvider </param>
        /// <returns> The translated string if the given string exists in the respective languages string format</returns>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A missing Text yields an empty string rather than a null value in XAML.
            if (Text == null)
                return "";
            // A new ResourceManager is built on every call, with the same base name as
            // AppResources.ResourceManager.
            ResourceManager resmgr = new ResourceManager("AllGamesLib.AppResources", typeof(AppResources).GetTypeInfo().Assembly);
            string translation = resmgr.GetString(Text, ci);
            // Keys with no entry for the culture or its fallbacks show the raw key text.
            if (translation == null)
                translation = Text; // Default translation
            return translation;
        }
    }
}
