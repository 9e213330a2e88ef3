using System;
using System.Globalization;
using Xamarin.Forms;

namespace AllGamesLib.MarkupExtensions
{
    /// <summary>
    /// This class converts a bool value to a Xamarin.Forms.GridLength.
    /// Usefull in MultiTriggers, for example
    /// </summary>
    public class BoolToGridLengthConverter : IValueConverter
    {
        /// <summary>
        /// Converts a bool value to a Xamarin.Forms.GridLength object.
        /// </summary>
        /// <param name="value">The bool value</param>
        /// <param name="targetType">The expected value type</param>
        /// <param name="parameter">An unused object</param>
        /// <param name="culture">An unused value</param>
        /// <returns>An Auto GridLength object if true, 0 Pixels otherwise</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throws if value is null or not a bool, since the unboxing cast has no fallback. A
            // zero-pixel absolute length collapses the row, while Auto sizes it to its content.
            return (bool)value ? GridLength.Auto : new GridLength(0);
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
            // One-way bindings only; a two-way binding through this converter will throw.
            throw new NotImplementedException();
        }

        public BoolToGridLengthConverter()
        {
        }
    }
}
