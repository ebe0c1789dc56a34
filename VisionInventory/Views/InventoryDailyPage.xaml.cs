using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VisionInventory.Models;
using VisionInventory.ViewModels;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using VisionInventory.Views;
	using ExcelDataReader;
using Newtonsoft.Json;

namespace VisionInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryDailyPage : ContentPage
    {
        public InventoryDailyPage()
        {
            // InitializeComponent also creates the view model that the XAML sets as
            // BindingContext.
            InitializeComponent();
        }
    }
}
