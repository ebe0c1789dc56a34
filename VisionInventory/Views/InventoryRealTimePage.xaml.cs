/*
 * Code-behind for a Xamarin.Forms page whose constructor builds its UI from XAML compiled at build
 * time.
 */
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace VisionInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryRealTimePage : ContentPage
    {
        public InventoryRealTimePage()
        {
            // Creates the XAML-declared controls; code using named elements must run after this
            // call.
            InitializeComponent();
        }
    }
}
