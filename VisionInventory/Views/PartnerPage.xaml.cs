/*
 * Loads the page from XAML, then gives its view model the PartnerList control before calling Init.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VisionInventory.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PartnerPage : ContentPage {
    public PartnerPage() {
        // Must run before the lines below, which read PartnerList and BindingContext.
        this.InitializeComponent();

        (this.BindingContext as ViewModels.PartnerViewModel)._collectionView= this.PartnerList;
        (this.BindingContext as ViewModels.PartnerViewModel)?.Init();
    }
}
