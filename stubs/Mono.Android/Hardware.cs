// Device stand-in for Mono.Android's Android.Hardware.Camera and Android.Media.MediaPlayer: the
// camera keeps its parameters (torch and focus modes), the player counts the sounds it plays.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Hardware
{
    [Register("android/hardware/Camera", DoNotGenerateAcw = true)]
    public class Camera : Java.Lang.Object
    {
        Parameters parameters = new Parameters();

        Camera() { }

        /// <summary>
        /// Whether this device's camera has a torch; without one, asking for it fails.
        /// </summary>
        public static bool HasFlash { get; set; } = true;

        public static Camera Open() => new Camera();

        public Parameters GetParameters() => parameters.Copy();

        public void SetParameters(Parameters value)
        {
            if (value.FlashMode == "torch" && !HasFlash)
                throw new Java.Lang.RuntimeException("setParameters failed");
            parameters = value.Copy();
        }

        public class Parameters : Java.Lang.Object
        {
            public string FlashMode { get; set; } = "off";

            public string FocusMode { get; set; } = "auto";

            public IList<string> SupportedFocusModes { get; } = new List<string> { "auto", "continuous-picture", "continuous-video" };

            internal Parameters Copy() => new Parameters { FlashMode = FlashMode, FocusMode = FocusMode };
        }
    }
}

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        string source;

        /// <summary>
        /// How many sounds the device's players have started.
        /// </summary>
        public static int StartCount { get; private set; }

        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length) => source = fd.Path;

        public void Prepare()
        {
            if (source == null)
                throw new InvalidOperationException("No data source");
        }

        public void Start()
        {
            StartCount++;
            Console.WriteLine($"[media player] {System.IO.Path.GetFileName(source)}");
        }

        public void Release() => source = null;
    }
}
