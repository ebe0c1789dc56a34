/*
 * Xamarin.Forms page whose constructor only builds its layout from XAML compiled at build time.
 */
using System.Runtime.CompilerServices;
using VisionInventory.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace VisionInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderEditPage : ContentPage
    {
        public OrderEditPage()
        {
            // Creates the XAML-defined controls, so it must run before anything touches them.
            InitializeComponent();
        }
    }
}
