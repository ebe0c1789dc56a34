// Stand-in for Mono.Android's Android.Content, Android.Content.Res, Android.Net and
// Android.Provider: a context reads the app's assets from the Assets folder beside it and records
// the activities it is asked to start.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    public class Intent : Java.Lang.Object
    {
        public Intent(string action) => Action = action;

        public string Action { get; }

        public Android.Net.Uri Data { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }
    }

    public class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string VibratorService = "vibrator";

        static readonly List<Intent> startedActivities = new List<Intent>();
        static readonly Android.OS.Vibrator vibrator = new Android.OS.Vibrator();

        /// <summary>
        /// The activities started on this device, oldest first.
        /// </summary>
        public static IReadOnlyList<Intent> StartedActivities => startedActivities;

        /// <summary>
        /// A fixed name here, while on a device it is the package name from the app's manifest.
        /// </summary>
        public virtual string PackageName => "com.lanredor.visioninventory";

        public Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();

        /// <summary>
        /// The app's private files, under the device's data folder: DEVICE_DATA when set, else the
        /// user's local application data.
        /// </summary>
        public Java.IO.File FilesDir
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("DEVICE_DATA");
                if (string.IsNullOrEmpty(root))
                    root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "device");
                return new Java.IO.File(Directory.CreateDirectory(Path.Combine(root, "files")).FullName);
            }
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService: return new Android.Views.LayoutInflater(this);
                case VibratorService: return vibrator;
                default: return null;
            }
        }

        /// <summary>
        /// Only records and prints the intent, while on a device the system starts the activity it
        /// names.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            startedActivities.Add(intent);
            Console.WriteLine($"[activity] {intent.Action} {intent.Data}");
        }
    }
}

namespace Android.Content.Res
{
    public class AssetFileDescriptor : Java.Lang.Object
    {
        public AssetFileDescriptor(string path)
        {
            FileDescriptor = new Java.IO.FileDescriptor(path);
            Length = new FileInfo(path).Length;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }

        /// <summary>
        /// Always 0 here, since each asset is its own file, while on a device an asset can begin
        /// partway into the package file.
        /// </summary>
        public long StartOffset => 0;

        public long Length { get; }

        public void Close() { }
    }

    public class AssetManager : Java.Lang.Object
    {
        public AssetFileDescriptor OpenFd(string fileName)
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Assets", fileName);
            if (!File.Exists(path))
                throw new Java.IO.FileNotFoundException(fileName);
            return new AssetFileDescriptor(path);
        }
    }

    public class Resources : Java.Lang.Object
    {
        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text) => this.text = text;

        /// <summary>
        /// Joins the parts exactly as given, while Android's Uri.fromParts also encodes them.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            new Uri(fragment == null ? $"{scheme}:{ssp}" : $"{scheme}:{ssp}#{fragment}");

        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}
