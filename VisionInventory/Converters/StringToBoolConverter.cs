using System;
using System.Globalization;
using Xamarin.Forms;

namespace VisionInventory.Converters
{
    /// <summary>
    /// Flags are stored as "Y"/"N": "Y" is a ticked box, and a ticked box is "Y".
    /// </summary>
    public class StringToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as string == "Y";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isChecked && isChecked ? "Y" : "N";
        }
    }
}
