using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VisionInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductPage : ContentPage
    {
        /// <summary>
        /// BindingContext is the ProductViewModel declared in XAML; it gets the CollectionView so
        /// a new product can be scrolled into view.
        /// </summary>
        public ProductPage()
        {
            InitializeComponent();

            (BindingContext as ViewModels.ProductViewModel)._collectionView = ProductList;
        }
    }
}
