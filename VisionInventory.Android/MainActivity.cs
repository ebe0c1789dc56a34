/*
 * Launcher activity: after the base setup it initialises Xamarin.Forms, and only then loads the
 * shared App, whose pages need Forms to be ready.
 */
using Android.App;
using Android.OS;

namespace VisionInventory.Droid
{
    [Activity(Label = "VisionInventory", MainLauncher = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}
