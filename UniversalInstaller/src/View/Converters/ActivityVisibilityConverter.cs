/*
 * Turns a bool binding value into Visibility: true shows the element, while false or null collapse
 * it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace UniversalInstaller.View.Converters
{
    class ActivityVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility visibility = Visibility.Collapsed;
            // The null check comes first so an unset value collapses; a non-null value must be a
            // bool, or the unboxing cast throws.
            if (value != null && (bool)value)
            {
                visibility = Visibility.Visible;
            }

            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
