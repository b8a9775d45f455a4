using System;
using System.Windows;
using System.Windows.Data;

namespace DorreTor.Module
{
    public class IntCompToBoolConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Non-int values and non-string parameters give false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int && parameter is string)
            {
                return (int)value == int.Parse((string)parameter);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A checked button gives the parameter's number, which must parse as an int; an unchecked
        /// one leaves the value to the button that was chosen.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true.Equals(value) ? int.Parse((string)parameter) : Binding.DoNothing;
        }

        #endregion
    }
}
