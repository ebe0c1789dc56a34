using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VisionInventory.Services;
using VisionInventory.Models;
using VisionInventory.Resources.Language;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using VisionInventory.ViewModels;
using Xamarin.CommunityToolkit.Extensions;

namespace VisionInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderLinePage : ContentPage
    {
        /// <summary>
        /// Shows an error popup for the first stored order line flagged as crashed; lines after it
        /// are not reported, and nothing is shown when none exists.
        /// </summary>
        void GetCrashes()
        {
            OrderLine ol = Database.db.Records<OrderLine>().Where(x => x.Crash == true).FirstOrDefault();
            // FirstOrDefault yields null when no line has Crash set.
            if (ol != null)
            {
                vm.okPopup(AppResource.Error, ol.ErrorMsg);
            }
        }
    }
}
