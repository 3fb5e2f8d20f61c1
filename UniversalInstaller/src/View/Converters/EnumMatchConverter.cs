using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace UniversalInstaller.View.Converters
{
    /// <summary>
    /// True when an enum value's name is the ConverterParameter, or when a list of values (the
    /// printer's languages) holds that value; a checked radio button sets the value named by its
    /// parameter.
    /// </summary>
    public class EnumMatchConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IEnumerable values = value as IEnumerable;
            if (values != null)
                return values.Cast<object>().Any(v => v.ToString() == parameter.ToString());
            return value != null && value.ToString() == parameter.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool && (bool)value) ? Enum.Parse(targetType, parameter.ToString()) : Binding.DoNothing;
        }
    }
}
