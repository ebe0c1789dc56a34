/*
 * Exercises barcode scanning from the camera preview through to the view models. Each test feeds
 * detections into the running camera source with Capture and checks the lines or fields they
 * produce. Seen builds a detection whose bounding box is 200 wide and 100 high at a chosen left
 * edge, and RendererOf reaches the native renderer behind the page's scanner control.
 * OpenLinesAsync opens an inbound order line page with no hold after each scan. Settings a test
 * changes are set back in finally blocks, so the next test starts from the usual values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Android.Media;
using Newtonsoft.Json;
using VisionInventory.Droid;
using BarcodeFormat = Android.Gms.Vision.Barcodes.BarcodeFormat;
using Settings = VisionInventory.Helpers.Settings;
using VisionInventory.ViewModels;
using VisionInventory.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace VisionInventory.Tests
{
    public class ScanningTests
    {
        /// <summary>
        /// A left edge of 100 puts the box at 100 to 300 across and 100 to 200 down; a large left
        /// edge such as 5000 moves it out of the frame the scanner takes barcodes from.
        /// </summary>
        static Barcode Seen(string code, BarcodeFormat format = BarcodeFormat.Code128, int left = 100) =>
            new Barcode { RawValue = code, Format = format, BoundingBox = new Android.Graphics.Rect(left, 100, left + 200, 200) };

        static CameraPreviewRenderer RendererOf(Page page) =>
            (CameraPreviewRenderer)Platform.GetRenderer(page.FindByName<CameraPreview>("scannerControl"));

        static async Task<(OrderLinePage Page, OrderLineViewModel Vm)> OpenLinesAsync()
        {
            // ScannerCoutinueTime is cleared before the page opens; at 1 a capture takes at least
            // a second, as ScannerSettingsReachTheDevice measures.
            Settings.Instance.ScannerCoutinueTime = 0;
            var (page, vm, _) = await OrderLineTests.OpenAsync("IB");
            return (page, vm);
        }

        [Fact]
        public async Task BarcodeInTheFrameWhileScanningAddsItsLine()
        {
            var products = new List<Models.ProductModel>();
            for (var i = 0; i < 4; i++)
                products.Add(await AppHost.NewProductAsync());
            var (page, vm) = await OpenLinesAsync();
            Assert.NotNull(RendererOf(page));

            CameraSource.Running.Capture(Seen(products[0].Barcode));
            AppHost.Until(() => vm.OrderLines.Count == 1, "the scanned line");
            Assert.Equal(products[0].Barcode, vm.OrderLines[0].Barcode);

            // The box at 5000 lies outside the frame, so products[1] adds no line.
            CameraSource.Running.Capture(Seen(products[1].Barcode, left: 5000));
            // Two barcodes in one capture add a single line, so the count reaches 2, not 3.
            CameraSource.Running.Capture(Seen(products[2].Barcode), Seen(products[3].Barcode, left: 600));
            AppHost.Until(() => vm.OrderLines.Count == 2, "one line of the two");
            // Tapping the button stops scanning, so products[1], now inside the frame, is still
            // not added; the delay gives any late line time to show before the count is checked.
            page.FindByName<Image>("BarcodeScanButton").Tap();
            CameraSource.Running.Capture(Seen(products[1].Barcode));

            await Task.Delay(200);
            Assert.Equal(2, vm.OrderLines.Count);
            Assert.DoesNotContain(vm.OrderLines, l => l.Barcode == products[1].Barcode);
        }

        static async Task SaveFormatsAsync(params Helpers.BarcodeFormat[] formats)
        {
            // Start runs first so Application.Current exists before its properties are written.
            AppHost.Start();
            // The formats are stored as a JSON array under SupportBarcodeFormat and take effect on
            // the next order line page, which is why each check opens the page again.
            Application.Current.Properties["SupportBarcodeFormat"] = JsonConvert.SerializeObject(formats);
            await Application.Current.SavePropertiesAsync();
        }

        [Fact]
        public async Task DetectorReadsTheSavedFormats()
        {
            var product = await AppHost.NewProductAsync();
            try
            {
                await SaveFormatsAsync(Helpers.BarcodeFormat.QrCode);
                var (page, vm) = await OpenLinesAsync();
                // With only QrCode saved, a Code128 detection is ignored; the 200 ms wait gives it
                // time to show as a line if it were taken.
                CameraSource.Running.Capture(Seen(product.Barcode, BarcodeFormat.Code128));
                await Task.Delay(200);
                Assert.Empty(vm.OrderLines);
                CameraSource.Running.Capture(Seen(product.Barcode, BarcodeFormat.QrCode));
                AppHost.Until(() => vm.OrderLines.Count == 1, "the QR code");

                // EveryOneD accepts Code128 and AllFormats accepts Code93; each reopened page
                // starts with no lines, so the count goes back to 1.
                await SaveFormatsAsync(Helpers.BarcodeFormat.EveryOneD);
                (page, vm) = await OpenLinesAsync();
                CameraSource.Running.Capture(Seen(product.Barcode, BarcodeFormat.Code128));
                AppHost.Until(() => vm.OrderLines.Count == 1, "a one-dimensional code");

                await SaveFormatsAsync(Helpers.BarcodeFormat.AllFormats);
                (page, vm) = await OpenLinesAsync();
                CameraSource.Running.Capture(Seen(product.Barcode, BarcodeFormat.Code93));
                AppHost.Until(() => vm.OrderLines.Count == 1, "any format");
            }
            finally
            {
                // Removing the key puts scanning back on its default formats for later tests.
                AppHost.Start();
                Application.Current.Properties.Remove("SupportBarcodeFormat");
                await Application.Current.SavePropertiesAsync();
            }
        }

        [Fact]
        public async Task ScanToggleDrivesTheStatusAndOneHitClosesANonContinuousScanner()
        {
            var product = await AppHost.NewProductAsync();
            Settings.Instance.ScannerCoutinueTime = 0;
            AppHost.Start();
            ((MainAppViewModel)AppHost.TopPage.BindingContext).ProductCommand.Run();
            AppHost.Until(() => AppHost.TopPage is ProductPage, "the product page");
            var page = AppHost.TopPage;
            var vm = (ProductViewModel)page.BindingContext;
            AppHost.Until(() => vm.ScannerStatus != null, "the scanner status");
            // Before any scan the product page shows the invalid status, a camera row of height 0
            // and no camera.
            Assert.Equal(("Scanning invalid", 0, false), (vm.ScannerStatus, vm.MainGridRowHeightForCamera, vm.IsAbleCamera));

            var scan = page.FindByName<CameraPreview>("scannerControl");
            vm.BarcodeScanCommand.Run(scan);
            AppHost.Until(() => vm.IsAbleCamera, "the camera");
            // The first run opens the camera at the saved ScanViewHeight and marks scanning valid,
            // in color #669900.
            Assert.Equal(("Scanning valid", Settings.Instance.ScanViewHeight, true), (vm.ScannerStatus, vm.MainGridRowHeightForCamera, vm.IsAbleCamera));
            Assert.Equal(Xamarin.Forms.Color.FromHex("#669900"), vm.ScannerStatusColor);
            // A second run only pauses: the status turns invalid while the camera stays open, and
            // a third run resumes scanning.
            vm.BarcodeScanCommand.Run(scan);
            AppHost.Until(() => vm.ScannerStatus == "Scanning invalid", "the scanning to stop");
            Assert.Equal(("Scanning invalid", true), (vm.ScannerStatus, vm.IsAbleCamera));
            vm.BarcodeScanCommand.Run(scan);

            CameraSource.Running.Capture(Seen(product.Barcode));

            // One hit puts the barcode into ProductSarg and closes the camera, bringing status,
            // row height and IsAbleCamera back to their starting values.
            AppHost.Until(() => vm.ProductSarg == product.Barcode && !vm.IsAbleCamera, "the scanned barcode and the scanner to close");
            Assert.Equal(("Scanning invalid", 0, false), (vm.ScannerStatus, vm.MainGridRowHeightForCamera, vm.IsAbleCamera));
        }

        [Fact]
        public async Task ContinuousScanOffStopsAfterOneBarcodeAndExitCloses()
        {
            var first = await AppHost.NewProductAsync();
            var second = await AppHost.NewProductAsync();
            Settings.Instance.IsContinuousScan = false;
            try
            {
                var (page, vm) = await OpenLinesAsync();
                CameraSource.Running.Capture(Seen(first.Barcode));
                // With continuous scan off, the second detection is dropped after the first adds
                // its line, and the camera stays open with scanning invalid.
                CameraSource.Running.Capture(Seen(second.Barcode));
                AppHost.Until(() => vm.OrderLines.Count == 1, "the first line");
                Assert.Equal(("Scanning invalid", true), (vm.ScannerStatus, vm.IsAbleCamera));

                page.FindByName<Image>("BarcodeScanButton").Tap();
                AppHost.Until(() => vm.ScannerStatus == "Scanning valid", "the scanning to start");
                // The exit button lives in the renderer's native view, not in the Forms page, so
                // it is clicked through Android.
                RendererOf(page).Control.FindViewById<Android.Widget.ImageButton>(Resource.Id.exitButton).PerformClick();

                // Exiting stops the camera source at once; the view model catches up afterwards,
                // hence the wait.
                Assert.Null(CameraSource.Running);
                AppHost.Until(() => !vm.IsAbleCamera, "the scanner to close");
                Assert.Equal(("Scanning invalid", 0, false), (vm.ScannerStatus, vm.MainGridRowHeightForCamera, vm.IsAbleCamera));
            }
            finally
            {
                Settings.Instance.IsContinuousScan = true;
            }
        }

        [Fact]
        public async Task FlashSwitchesTheTorchAndAFailureIsReported()
        {
            var (page, _) = await OpenLinesAsync();
            var flash = RendererOf(page).Control.FindViewById<Android.Widget.ImageButton>(Resource.Id.buttonFlash);

            flash.PerformClick();
            // Each click toggles the camera's flash mode between "torch" and "off".
            Assert.Equal("torch", CameraInfo.GetCamera(CameraSource.Running).GetParameters().FlashMode);
            flash.PerformClick();
            Assert.Equal("off", CameraInfo.GetCamera(CameraSource.Running).GetParameters().FlashMode);

            // Without flash, setParameters fails, and the failure is reported as a crashes output
            // line rather than thrown into the test.
            Android.Hardware.Camera.HasFlash = false;
            try
            {
                flash.PerformClick();
                AppHost.WaitForOutput("[crashes] RuntimeException: setParameters failed");
            }
            finally
            {
                Android.Hardware.Camera.HasFlash = true;
            }
        }

        [Fact]
        public async Task ScannerSettingsReachTheDevice()
        {
            var product = await AppHost.NewProductAsync();
            Settings.Instance.ScanningResolution = 1;
            Settings.Instance.Fps = 15;
            Settings.Instance.IsScanBeep = true;
            Settings.Instance.IsScanVibrate = true;
            var (page, vm) = await OpenLinesAsync();
            // This is set after opening because OpenLinesAsync clears it; 1 makes each capture
            // hold for at least 1000 ms, which the stopwatch checks.
            Settings.Instance.ScannerCoutinueTime = 1;
            try
            {
                // Resolution 1 maps to a 720 by 480 preview, and Fps 15 is passed on as the
                // requested rate.
                Assert.Equal((720, 480, 15f), (CameraSource.Running.PreviewSize.Width, CameraSource.Running.PreviewSize.Height, CameraSource.Running.RequestedFps));
                var beeps = MediaPlayer.StartCount;
                var vibrator = (Android.OS.Vibrator)Android.App.Application.Context.GetSystemService(Android.Content.Context.VibratorService);
                var vibrated = vibrator.VibratedMilliseconds;
                var clock = Stopwatch.StartNew();

                CameraSource.Running.Capture(Seen(product.Barcode));

                Assert.True(clock.ElapsedMilliseconds >= 1000);
                Assert.Equal(beeps + 1, MediaPlayer.StartCount);
                // One capture plays one beep and one 500 ms vibration.
                Assert.Equal(vibrated + 500, vibrator.VibratedMilliseconds);
            }
            finally
            {
                Settings.Instance.ScanningResolution = 0;
                Settings.Instance.Fps = 30;
                Settings.Instance.ScannerCoutinueTime = 0;
            }
        }
    }
}
