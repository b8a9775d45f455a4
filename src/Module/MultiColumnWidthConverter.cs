/*
 * Converts a bound double into a width or height using a rule picked by the parameter. Aspect
 * multiplies by the wallpaper height-to-width ratio; a number of 1 or more splits the value into
 * that many columns; -1 or less chooses a column count from a least width and a most count; other
 * non-zero numbers scale. Non-positive input gives 0, and a parameter of 0 or unparsable text
 * gives NaN.
 */
using System;
using System.Windows.Data;

namespace DorreTor.Module
{
    public class MultiColumnWidthConverter : IValueConverter
    {
        /// <summary>
        /// Height-to-width ratio, cached on first Aspect use, so later changes to the init data do
        /// not reach this instance.
        /// </summary>
        private double aspect = double.NaN;
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((double)value <= 0)
            {
                return 0;
            }
            if (parameter.Equals("Aspect"))
            {
                if (double.IsNaN(aspect) == true)
                {
                    if (App.CurrentApp != null && App.CurrentApp.ApiInit != null)
                    {
                        aspect = (double)App.CurrentApp.ApiInit.bizhi_height / App.CurrentApp.ApiInit.bizhi_width;
                    }
                    else
                    {
                        aspect = 9.0 / 16.0;// default
                    }

                }
                return (double)value * aspect;
            }
            double p = 0;
            if (parameter is string)
            {
                double.TryParse((string)parameter, out p);
            }
            if (p >= 1)
            {
                // Example: 1000 with parameter 3 gives 1000 / 3 - 4, about 329.3. Any fraction in
                // the parameter is dropped.
                return (double)value / (int)p - 4;
            }
            else if (p <= -1)
            {
                // Example with parameter -200.4: at 1000, intValue 5 exceeds fPart 4, so each
                // column is 1000 / 4 - 4 = 246. At 700, intValue is 3, so the remainder 100 is
                // spread to give 200 + 100 / 3 - 4, about 229.3.
                var val = (double)value;
                var intPart = Math.Floor(Math.Abs(p));
                int intValue = (int)(val / intPart);
                var fPart = (int)(Math.Round((Math.Abs(p) - intPart) * 10));
                // The integer part is the least column width and the tenths the most columns: when
                // more columns fit, the most columns share the width, otherwise those that fit do.
                if (fPart < intValue || intValue == 0)
                {
                    return val / fPart - 4;
                }
                else
                {
                    var dec = val % intPart;
                    return intPart + dec / intValue - 4;
                }
            }
            else if (p != 0)
            {
                // Fractional parameters scale: 0.5 halves the value, while -0.5 divides by 0.5 and
                // so doubles it.
                if (p > 0)
                    return (double)value * p;
                else
                    return (double)value / Math.Abs(p);
            }
            else
            {
                return double.NaN;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
