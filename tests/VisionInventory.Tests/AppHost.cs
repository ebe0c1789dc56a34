using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using VisionInventory.Data;
using VisionInventory.Droid;
using VisionInventory.Models;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestFramework("VisionInventory.Tests.MainThreadTestFramework", "VisionInventory.Tests")]

namespace VisionInventory.Tests
{
    /// <summary>
    /// Runs the tests on the device's main thread, where the user's steps run: what a test does on
    /// the app and the conditions it waits on are main-thread work, one piece at a time with the
    /// app's own.
    /// </summary>
    public class MainThreadTestFramework : XunitTestFramework
    {
        public MainThreadTestFramework(IMessageSink messageSink) : base(messageSink)
        {
        }

        protected override ITestFrameworkExecutor CreateExecutor(AssemblyName assemblyName) =>
            new Executor(assemblyName, SourceInformationProvider, DiagnosticMessageSink);

        class Executor : XunitTestFrameworkExecutor
        {
            public Executor(AssemblyName assemblyName, ISourceInformationProvider sourceInformationProvider, IMessageSink diagnosticMessageSink)
                : base(assemblyName, sourceInformationProvider, diagnosticMessageSink)
            {
            }

            protected override void RunTestCases(IEnumerable<IXunitTestCase> testCases, IMessageSink executionMessageSink, ITestFrameworkExecutionOptions executionOptions) =>
                MainLooper.Context.Post(_ => base.RunTestCases(testCases, executionMessageSink, executionOptions), null);
        }
    }

    /// <summary>
    /// Starts the app the way Android does, through MainActivity, on a device data folder of this
    /// test run, and waits for what the app does in the background.
    /// </summary>
    public static class AppHost
    {
        static readonly object consoleLock = new object();
        static StringWriter console = new StringWriter();
        static int unique;

        static AppHost()
        {
            Environment.SetEnvironmentVariable("DEVICE_DATA", Path.Combine(Path.GetTempPath(), "vi-tests-" + Guid.NewGuid().ToString("N")));
            Console.SetOut(TextWriter.Synchronized(console));
            // The tests read the English texts, whatever this machine's culture is.
            VisionInventory.Helpers.Settings.Instance.Language = "en";
        }

        public static Application Start()
        {
            TakeOutput();
            new MainActivity().PerformCreate(new Android.OS.Bundle());
            WaitForDatabase();
            return Application.Current;
        }

        /// <summary>
        /// The first start creates the database: once InventoryDB.Instance is awaited, its indexes
        /// and triggers stand, so the first order line already moves stock.
        /// </summary>
        static void WaitForDatabase()
        {
            InventoryDB.Instance.GetAwaiter().GetResult();
            using var connection = new SQLite.SQLiteConnection(Constants.DatabasePath);
            Assert.True(connection.ExecuteScalar<int>("SELECT COUNT(*) FROM sqlite_master WHERE type IN ('trigger', 'index') AND sql IS NOT NULL") >= 15, "the database's indexes and triggers");
        }

        public static INavigation Navigation => Application.Current.MainPage.Navigation;

        public static Page TopPage => Navigation.NavigationStack.Last();

        /// <summary>
        /// What the app has printed (alerts, snack bars, shares) since the last call.
        /// </summary>
        public static string Output
        {
            get
            {
                lock (consoleLock)
                    return console.ToString();
            }
        }

        public static void WaitForOutput(string text) => Until(() => Output.Contains(text), text);

        public static string TakeOutput()
        {
            lock (consoleLock)
            {
                var text = console.ToString();
                console.GetStringBuilder().Clear();
                return text;
            }
        }

        /// <summary>
        /// Lets the main thread run the app's work, one piece at a time, until the condition holds.
        /// </summary>
        public static void Until(Func<bool> condition, string what = "condition")
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("Timed out waiting for " + what);
                MainLooper.RunNext(20);
            }
        }

        public static IEnumerable<Element> Descendants(this Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

        public static T Find<T>(this Element element, Func<T, bool> match = null) where T : Element =>
            element.Descendants().OfType<T>().First(e => match == null || match(e));

        /// <summary>
        /// The row a collection view shows for an item.
        /// </summary>
        public static View Row(this ItemsView itemsView, object item)
        {
            View Shown() => ((IElementController)itemsView).LogicalChildren.OfType<View>().FirstOrDefault(v => v.BindingContext == item);
            Until(() => Shown() != null, "the row");
            return Shown();
        }

        public static void Tap(this View view) =>
            view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);

        public static void Run(this System.Windows.Input.ICommand command, object parameter = null)
        {
            Until(() => command.CanExecute(parameter), "the command to be enabled");
            command.Execute(parameter);
        }

        /// <summary>
        /// The user picks the file for the import command; waits for the import's report.
        /// </summary>
        public static void Import(System.Windows.Input.ICommand import, string file, string report)
        {
            Xamarin.Essentials.FilePicker.NextFile = file;
            try
            {
                import.Run();
                WaitForOutput(report);
            }
            finally
            {
                Xamarin.Essentials.FilePicker.NextFile = null;
            }
        }

        /// <summary>
        /// Runs the export command and opens the workbook it handed to the share sheet; with
        /// nothing to export, checks that no share sheet opened and returns null.
        /// </summary>
        public static NPOI.XSSF.UserModel.XSSFWorkbook Export(System.Windows.Input.ICommand export, Func<bool> done, bool expectFile = true)
        {
            var before = Xamarin.Essentials.Share.LastRequest;
            export.Run();
            Until(() => done() && (!expectFile || Xamarin.Essentials.Share.LastRequest != before), "the export");
            if (!expectFile)
            {
                Assert.Same(before, Xamarin.Essentials.Share.LastRequest);
                return null;
            }
            return new NPOI.XSSF.UserModel.XSSFWorkbook(Xamarin.Essentials.Share.LastRequest.File.FullPath);
        }

        public static string NewBarcode() => $"T{DateTime.UtcNow:HHmmssfff}{Interlocked.Increment(ref unique)}";

        public static async Task<ProductModel> NewProductAsync(string name = "Widget")
        {
            var product = new ProductModel { ProductName = name, Barcode = NewBarcode(), Location = "A1", Category = "Tools", Cost = 2, Price = 5 };
            var db = await InventoryDB.Instance;
            await db.InsertAsync(product);
            return product;
        }

        public static async Task<OrderModel> NewOrderAsync(string orderType, int partnerID = 0, string date = null)
        {
            date ??= DateTime.Now.ToString("yyyy-MM-dd");
            var order = new OrderModel { OrderDate = date, ConfirmDate = date, OrderType = orderType, PartnerID = partnerID };
            await (await InventoryDB.Instance).InsertAsync(order);
            return order;
        }
    }
}
