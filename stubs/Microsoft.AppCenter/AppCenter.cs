// Plain stand-in for Microsoft.AppCenter, Microsoft.AppCenter.Analytics and
// Microsoft.AppCenter.Crashes: nothing is sent; what the app reports is printed.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// Only prints the service count and ignores the secret, while the real SDK starts these
        /// services.
        /// </summary>
        public static void Start(string appSecret, params Type[] services) =>
            Console.WriteLine($"[appcenter] started with {services.Length} service(s)");
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            Console.WriteLine($"[analytics] {name}");
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            Console.WriteLine($"[crashes] {exception.GetType().Name}: {exception.Message}");
    }
}
