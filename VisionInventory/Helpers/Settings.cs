using Xamarin.Essentials;

namespace VisionInventory.Helpers
{
    /// <summary>
    /// The user's choices, kept in the device preferences so they outlive the app.
    /// </summary>
    public class Settings
    {
        private static readonly Settings instance = new Settings();
        private Settings() { }
        public static Settings Instance { get { return instance; } }

        /// <summary>
        /// Short name of the UI language, e.g. "en". Empty until the first start picks one.
        /// </summary>
        public string Language
        {
            get => Preferences.Get(nameof(Language), string.Empty);
            set => Preferences.Set(nameof(Language), value);
        }

        /// <summary>
        /// Height of the camera row on the scanning pages.
        /// </summary>
        public int ScanViewHeight
        {
            get => Preferences.Get(nameof(ScanViewHeight), 200);
            set => Preferences.Set(nameof(ScanViewHeight), value);
        }

        public bool IsScanDuplicate
        {
            get => Preferences.Get(nameof(IsScanDuplicate), false);
            set => Preferences.Set(nameof(IsScanDuplicate), value);
        }

        public bool IsScanDuplicateCount
        {
            get => Preferences.Get(nameof(IsScanDuplicateCount), true);
            set => Preferences.Set(nameof(IsScanDuplicateCount), value);
        }

        public bool IsScanRightAway
        {
            get => Preferences.Get(nameof(IsScanRightAway), true);
            set => Preferences.Set(nameof(IsScanRightAway), value);
        }

        /// <summary>
        /// Pause after each scanned barcode, in seconds.
        /// </summary>
        public int ScannerCoutinueTime
        {
            get => Preferences.Get(nameof(ScannerCoutinueTime), 1);
            set => Preferences.Set(nameof(ScannerCoutinueTime), value);
        }

        public bool IsContinuousScan
        {
            get => Preferences.Get(nameof(IsContinuousScan), true);
            set => Preferences.Set(nameof(IsContinuousScan), value);
        }

        public int Fps
        {
            get => Preferences.Get(nameof(Fps), 30);
            set => Preferences.Set(nameof(Fps), value);
        }

        /// <summary>
        /// Index of a Models.VideoResolution value, in the settings page's picker order.
        /// </summary>
        public int ScanningResolution
        {
            get => Preferences.Get(nameof(ScanningResolution), 0);
            set => Preferences.Set(nameof(ScanningResolution), value);
        }

        public bool IsScanBeep
        {
            get => Preferences.Get(nameof(IsScanBeep), true);
            set => Preferences.Set(nameof(IsScanBeep), value);
        }

        public bool IsScanVibrate
        {
            get => Preferences.Get(nameof(IsScanVibrate), true);
            set => Preferences.Set(nameof(IsScanVibrate), value);
        }
    }
}
