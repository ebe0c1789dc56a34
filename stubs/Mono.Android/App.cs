// Stand-in for Mono.Android's Android.App and Android.OS: the application context, activities the
// launcher creates, and the device's vibrator.
using System;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Application : Android.Content.Context
    {
        public static Android.Content.Context Context { get; } = new Application();
    }

    public class Activity : Android.Content.Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// What the system does when it creates the activity: it runs OnCreate.
        /// </summary>
        public void PerformCreate(Android.OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public class Vibrator : Java.Lang.Object
    {
        /// <summary>
        /// How long the device has vibrated in all, in milliseconds.
        /// </summary>
        public long VibratedMilliseconds { get; private set; }

        public void Vibrate(long milliseconds)
        {
            VibratedMilliseconds += milliseconds;
            Console.WriteLine($"[vibrator] {milliseconds} ms");
        }
    }
}
