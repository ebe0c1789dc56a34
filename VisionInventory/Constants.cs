using System.IO;
using Xamarin.Essentials;

namespace VisionInventory
{
    public static class Constants
    {
        public const string DatabaseFilename = "visioninventory.db3";

        /// <summary>
        /// The database file lives in the app's data folder.
        /// </summary>
        public static string DatabasePath => Path.Combine(FileSystem.AppDataDirectory, DatabaseFilename);
    }
}
