/*
 * Checks a Xamarin.Essentials permission and shows the system request only when it is not granted
 * yet, so callers get one bool and a granted permission asks nothing.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace VisionInventory.Helpers
{
    public static class PermissionMethods
    {
        /// <summary>
        /// Asks for the camera only when it is not granted yet. True when it is granted.
        /// </summary>
        public static async Task<bool> AskForRequiredCameraPermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (status != PermissionStatus.Granted)
                status = await Permissions.RequestAsync<Permissions.Camera>();
            return status == PermissionStatus.Granted;
        }

        /// <summary>
        /// Same check-then-request steps for storage write; any status other than Granted after the
        /// request gives false.
        /// </summary>
        public static async Task<bool> AskForRequiredStoragePermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
            if (status != PermissionStatus.Granted)
                status = await Permissions.RequestAsync<Permissions.StorageWrite>();
            return status == PermissionStatus.Granted;
        }
    }
}
