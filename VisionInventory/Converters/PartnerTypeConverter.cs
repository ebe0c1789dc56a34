/*
 * Turns a partner type code into its name in the current UI language for display; converting back
 * is not supported.
 */
using System;
using System.Globalization;
using VisionInventory.Resx;
using Xamarin.Forms;

namespace VisionInventory.Converters
{
    /// <summary>
    /// Partner type code to its name: "S" supplier, "C" customer.
    /// </summary>
    public class PartnerTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as string)
            {
                case "S": return AppResources.Supplier;
                case "C": return AppResources.Customer;
                // Any other value, including null or a non-string, comes back unchanged, e.g. "X"
                // shows as "X".
                default: return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter, since writing back throws.
            throw new NotImplementedException();
        }
    }
}
