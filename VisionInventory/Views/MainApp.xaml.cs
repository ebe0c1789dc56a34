using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VisionInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    /// <summary>
    /// This view displays the main application screen.
    /// </summary>
    public partial class MainApp : ContentPage
    {
        /// <summary>
        /// Initializes the main application view.
        /// </summary>
        public MainApp()
        {
            // Builds the page from XAML, which also creates the MainAppViewModel that every button
            // and toolbar command binds to.
            InitializeComponent();
        }

        /// <summary>
        /// This method fires when the view is about to appear.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
