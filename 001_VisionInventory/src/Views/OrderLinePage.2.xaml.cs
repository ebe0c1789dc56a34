using VisionInventory.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VisionInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderLinePage : ContentPage
    {
        public OrderLinePage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
                this.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            // Every instance of this page binds to the same shared view model, so its lines and
            // entry text carry over between visits.
            BindingContext = OrderLineViewModel.Instance;

            LoadSettings();
        }

        void LoadSettings()
        {
            // Only the exact text "FALSE" hides the camera row; any other value shows it at the
            // configured height.
            if (Functions.GetSetting("BarcodeScanVisible") == "FALSE")
            {
                MainGridRowCamera.Height = new GridLength(0, GridUnitType.Absolute);
            }
            else
            {
                MainGridRowCamera.Height = new GridLength(Functions.ToDouble(Functions.GetSetting("BarcodeScannerCameraHeight")), GridUnitType.Absolute);
            }
        }

        void TxtNewProduct_Focused(object sender, FocusEventArgs e)
        {
            // Camera grid is held at the configured height plus 4 while typing.
            gridCamera.HeightRequest = Functions.ToDouble(Functions.GetSetting("BarcodeScannerCameraHeight")) + 4;
        }


        void TxtNewProduct_Unfocused(object sender, FocusEventArgs e)
        {
            // -1 clears the fixed height and returns the grid to its default sizing.
            gridCamera.HeightRequest = -1;
        }

        void AddNew_Tapped(object sender, System.EventArgs e)
        {
            txtNewProduct.Focus();
        }
    }
}
