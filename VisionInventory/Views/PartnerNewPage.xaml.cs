/*
 * Passes the partner type and the page itself to the view model held in BindingContext each time
 * the page appears, and when it disappears with the selected partner's ID still 0, hands the view
 * model's _partnerID to the Completed callback.
 */
using VisionInventory.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VisionInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PartnerNewPage : ContentPage
    {
        /// <summary>
        /// Raised only from OnDisappearing; with no subscriber the call is skipped.
        /// </summary>
        public System.Action<int> Completed;
        private string _partnerType;

        public PartnerNewPage(string partnerType)
        {
            InitializeComponent();

            _partnerType = partnerType;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            (BindingContext as PartnerNewViewModel).ToolbarControl(this);

            (BindingContext as PartnerNewViewModel).Init(_partnerType);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // An ID of 0 on the selected partner decides whether Completed fires.
            if ((BindingContext as PartnerNewViewModel).SelectedPartner.ID == 0)
            {
                Completed?.Invoke((BindingContext as PartnerNewViewModel)._partnerID);
            }
        }
    }
}
