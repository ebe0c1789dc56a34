// Device stand-in for Xamarin.Essentials FileSystem: the app's data and cache folders live under
// one data folder, DEVICE_DATA when set, else the user's local application data.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        static string Root
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("DEVICE_DATA");
                if (string.IsNullOrEmpty(root))
                    root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "device");
                return root;
            }
        }

        public static string AppDataDirectory => Directory.CreateDirectory(Path.Combine(Root, "files")).FullName;

        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(Root, "cache")).FullName;
    }
}
