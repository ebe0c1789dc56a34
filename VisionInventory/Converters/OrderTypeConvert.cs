using System;
using System.Globalization;
using VisionInventory.Resx;
using Xamarin.Forms;

namespace VisionInventory.Converters
{
    /// <summary>
    /// Order type code to its name in the current language, e.g. "IB" to the inbound name. An
    /// unknown code is shown as it is.
    /// </summary>
    public class OrderTypeConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as string)
            {
                case "IB": return AppResources.IB;
                case "IR": return AppResources.IR;
                case "OB": return AppResources.OB;
                case "OR": return AppResources.OR;
                case "SA": return AppResources.SA;
                default: return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
