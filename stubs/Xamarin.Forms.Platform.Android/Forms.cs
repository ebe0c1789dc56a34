// Headless stand-in for Xamarin.Forms.Platform.Android's Forms.Init: it gives Xamarin.Forms the
// platform services of a phone with no screen, the device information, system resources, a store
// for Application.Properties kept in a file, answers to DisplayAlert, and the code-page encodings
// the device runtime has. Main-thread work runs on the device's one main thread (MainLooper): what
// Device.BeginInvokeOnMainThread is given is posted to it and run there one piece at a time, in
// order, and the continuation of each await begun there comes back to it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
            DependencyService.Register<IDeserializer, FileDeserializer>();
            Internals.Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            if (!IsInitialized)
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Forms), "Xamarin.SendAlert", (page, arguments) =>
                {
                    var answer = arguments.Cancel == null || Platform.Android.Platform.AcceptAlerts;
                    Console.WriteLine($"[alert] {arguments.Title}: {arguments.Message} -> {(answer ? arguments.Accept : arguments.Cancel)}");
                    arguments.SetResult(answer);
                });
            }
            IsInitialized = true;
        }

        class HeadlessDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }

        class HeadlessSystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class HeadlessTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer() => timer = new Timer(_ => SendSignals(), null, 0, 16);

            protected override void DisableTimer() => timer?.Dispose();
        }

        /// <summary>
        /// Keeps Application.Properties in a file of the app's data folder, as the device does.
        /// </summary>
        class FileDeserializer : IDeserializer
        {
            static string FilePath => Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "PropertyStore.forms");

            static DataContractSerializer Serializer => new DataContractSerializer(typeof(Dictionary<string, object>));

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                if (!File.Exists(FilePath))
                    return Task.FromResult<IDictionary<string, object>>(null);
                using (var stream = File.OpenRead(FilePath))
                    return Task.FromResult((IDictionary<string, object>)Serializer.ReadObject(stream));
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                using (var stream = File.Create(FilePath))
                    Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
                return Task.CompletedTask;
            }
        }

        class HeadlessPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !MainLooper.IsMainThread;

            public string RuntimePlatform => Device.Android;

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => MainLooper.Context.Post(_ => action(), null);

            public Ticker CreateTicker() => new HeadlessTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) =>
                string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Header: return 14;
                    case NamedSize.Caption: return 12;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using (var client = new HttpClient())
                    return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
            }

            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            public void OpenUriAction(Uri uri) => Console.WriteLine($"[open] {uri}");

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    if (!callback())
                        timer.Dispose();
                }, null, interval, interval);
            }

            // There is no window here; the launcher leaves when it is done.
            public void QuitApplication()
            {
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
                new SizeRequest(new Size(0, 0));
        }
    }

    /// <summary>
    /// The device's one main thread: what is posted to it runs there one piece at a time, in order,
    /// and, as it is the thread's SynchronizationContext, the continuations of awaits begun there
    /// come back to it.
    /// </summary>
    public sealed class MainLooper : SynchronizationContext
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        static readonly Thread thread = new Thread(() =>
        {
            SetSynchronizationContext(Context);
            while (true)
                RunNext(Timeout.Infinite);
        }) { IsBackground = true, Name = "main" };

        public static readonly MainLooper Context = new MainLooper();

        static MainLooper() => thread.Start();

        public static bool IsMainThread => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        /// <summary>
        /// Runs the work on the main thread and waits for it; what it throws is thrown here.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            var work = new Task(() => d(state));
            Post(_ => work.RunSynchronously(), null);
            work.GetAwaiter().GetResult();
        }

        /// <summary>
        /// On the main thread, runs the next piece of posted work, waiting for one up to the
        /// timeout.
        /// </summary>
        public static void RunNext(int millisecondsTimeout)
        {
            if (queue.TryTake(out var work, millisecondsTimeout))
                work();
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}
