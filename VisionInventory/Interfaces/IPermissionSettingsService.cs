namespace VisionInventory.Interfaces
{
    /// <summary>
    /// Opens the app's page in the device settings, where a refused permission can be granted.
    /// </summary>
    public interface IPermissionSettingsService
    {
        void OpenAppSettings();
    }
}
