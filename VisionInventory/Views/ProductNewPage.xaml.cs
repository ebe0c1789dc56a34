using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VisionInventory.Models;
using VisionInventory.ViewModels;

namespace VisionInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductNewPage : ContentPage
    {
        ProductNewViewModel _viewModel;

        /// <summary>
        /// Optional callback; invoked with the view model's _productID when the page disappears.
        /// </summary>
        public System.Action<int> Completed;

        public ProductNewPage(ProductNewViewModel viewModel)
        {
            InitializeComponent();

            // Assigned once so XAML bindings and the stored field share the same view model
            // instance passed by the caller.
            this.BindingContext = _viewModel = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _viewModel.ToolbarControl(this);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Reported only for a new product, as on the partner page, so a viewed product is
            // not added to the list a second time.
            if (_viewModel.SelectedProduct.ID == 0)
            {
                Completed?.Invoke(_viewModel._productID);
            }
        }

    }
}
