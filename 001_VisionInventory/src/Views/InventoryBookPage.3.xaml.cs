using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;
using VisionInventory.Models;
using VisionInventory.Services;

namespace VisionInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryBookPage : ContentPage
    {
    }
}
