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

        public ProductNewPage(ProductNewViewModel viewModel)
        {
            InitializeComponent();

            // Assigned once so XAML bindings and the stored field share the same view model
            // instance passed by the caller.
            this.BindingContext = _viewModel = viewModel;
        }

    }
}
