using Android.Content;
using VisionInventory.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(VisionInventory.Droid.PermissionSettingsService))]
namespace VisionInventory.Droid
{
    /// <summary>
    /// Opens this app's page in the system settings, where the user can grant a refused
    /// permission.
    /// </summary>
    public class PermissionSettingsService : IPermissionSettingsService
    {
        public void OpenAppSettings()
        {
            var context = Android.App.Application.Context;
            var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
            intent.AddFlags(ActivityFlags.NewTask);
            intent.SetData(Android.Net.Uri.FromParts("package", context.PackageName, null));
            context.StartActivity(intent);
        }
    }
}
