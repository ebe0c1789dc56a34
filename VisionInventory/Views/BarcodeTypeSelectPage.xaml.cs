using VisionInventory.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VisionInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeTypeSelectPage : ContentPage
    {
        public BarcodeTypeSelectPage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }

        /// <summary>
        /// Whenever the page leaves the screen, Save is called on the binding context, which must
        /// be a BarcodeTypeSelectViewModel.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (BindingContext as BarcodeTypeSelectViewModel).Save();
        }
    }
}
