/*
 * Renders the Forms CameraPreview on Android by inflating a layout with the camera preview, the
 * overlay, and flash and exit buttons. It builds a barcode detector for the formats stored in the
 * app properties as JSON, and a multiprocessor whose factory makes one tracker per barcode. It
 * also builds a back camera source whose size and frame rate come from Settings. The camera starts
 * at once when the element asks to scan right away, and otherwise waits for the element's toggle
 * event. The exit button closes the scanner, the flash button toggles the torch, and Dispose
 * releases the camera, the detector and the beep player.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Android.Hardware;
using Android.Media;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Newtonsoft.Json;
using VisionInventory.Helpers;
using VisionInventory.Models;
using VisionInventory.Views;
using Xamarin.Forms.Platform.Android;
using AndroidBarcodes = Android.Gms.Vision.Barcodes;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CameraPreview), typeof(VisionInventory.Droid.CameraPreviewRenderer))]

namespace VisionInventory.Droid
{
    public class CameraPreviewRenderer : ViewRenderer<CameraPreview, RelativeLayout>
    {
        CameraSourcePreview preview;
        GraphicOverlay graphicOverlay;

        CameraSource cameraSource;
        BarcodeDetector detector;
        ImageButton buttonFlash;
        ImageButton exitButton;
        GraphicBarcodeTrackerFactory graphicBarcodeTrackerFactory;

        MediaPlayer _playerBeep;
        MediaPlayer _playerCaution;

        public CameraPreviewRenderer(Context context) : base(context)
        {
            try
            {
                // The beep asset is prepared once per renderer; the player keeps its own hold on
                // the file, so the descriptor is closed. Any failure is only logged, and
                // _playerBeep then stays null when it is handed to the factory.
                AssetFileDescriptor afd1 = Context.Assets.OpenFd("beep07.mp3");

                _playerBeep = new MediaPlayer();
                _playerBeep.SetDataSource(afd1.FileDescriptor, afd1.StartOffset, afd1.Length);
                afd1.Close();
                _playerBeep.Prepare();
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CameraPreview> e)
        {
            base.OnElementChanged(e);

            // Runs when the element is replaced or removed. The button handlers and the old
            // element's toggle handler are detached here; the camera and detector are released in
            // Dispose.
            if (e.OldElement != null || Element == null)
            {
                buttonFlash.Click -= ButtonFlash_Click;
                exitButton.Click -= ExitButton_Click;
                if (e.OldElement != null)
                    e.OldElement.OnToggleScanning -= Element_OnToggleScanning;
                return;
            }

            if (e.NewElement != null)
            {
                // The inflated layout holds the preview, the overlay and both buttons. It becomes
                // the native control and is also passed to the tracker factory, which shows or
                // hides it.
                var layoutInflater = Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                var view = (RelativeLayout)layoutInflater.Inflate(Resource.Layout.camera_preview, FindViewById<RelativeLayout>(Resource.Id.main));

                preview = view.FindViewById<CameraSourcePreview>(Resource.Id.firePreview);
                graphicOverlay = view.FindViewById<GraphicOverlay>(Resource.Id.fireFaceOverlay);
                buttonFlash = view.FindViewById<ImageButton>(Resource.Id.buttonFlash);
                buttonFlash.Click += ButtonFlash_Click;

                exitButton = view.FindViewById<ImageButton>(Resource.Id.exitButton);
                exitButton.Click += ExitButton_Click;

                // The native control is set only once, so a later new element keeps the first
                // layout.
                if (Control == null)
                {
                    SetNativeControl(view);
                }

                // The property holds a JSON list of formats and must exist before the renderer
                // runs, because the dictionary indexer throws on a missing key.
                var format = Xamarin.Forms.Application.Current.Properties["SupportBarcodeFormat"].ToString();

                var availableFormat = JsonConvert.DeserializeObject<List<Helpers.BarcodeFormat>>(format);
                // AllFormats anywhere in the list wins over every other entry.
                if (availableFormat.Contains(Helpers.BarcodeFormat.AllFormats))
                {
                    detector = new BarcodeDetector.Builder(Android.App.Application.Context).Build();
                }
                else
                {
                    // The chosen formats are combined into one flag value. For example, [QrCode,
                    // Ean13] gives AllFormats | QrCode | Ean13.
                    var androidBarcodeFormat = ConvertToAndroid(JsonConvert.DeserializeObject<List<Helpers.BarcodeFormat>>(format));
                    detector = new BarcodeDetector.Builder(Context)
                        .SetBarcodeFormats(androidBarcodeFormat)
                        .Build();
                }

                // The factory holds the scanning flag that every tracker reads, and it sets the
                // layout's starting visibility from IsScanRightAway.
                graphicBarcodeTrackerFactory = new GraphicBarcodeTrackerFactory(graphicOverlay, preview, this.Element, view, _playerBeep, this.Element.IsContinuousScanning, Element.IsScanRightAway);

                #region Video Resolution
                int width, height;
                // A 480p setting requests 720 x 480. Any value other than the three listed falls
                // back to 1920 x 1080, the same as 1080p.
                switch (Settings.Instance.ScanningResolution)
                {
                    case (int)VideoResolution.Res480p:
                        width = 720;
                        height = 480;
                        break;
                    case (int)VideoResolution.Res720p:
                        width = 1280;
                        height = 720;
                        break;
                    case (int)VideoResolution.Resp1080:
                        width = 1920;
                        height = 1080;
                        break;
                    default:
                        width = 1920;
                        height = 1080;
                        break;
                }
                #endregion

                // The multiprocessor asks the factory for a new tracker whenever a new barcode
                // appears, so each barcode gets its own tracker and graphic.
                detector.SetProcessor(new MultiProcessor.Builder(graphicBarcodeTrackerFactory).Build());
                // Frames flow from this camera source to the detector and then on to the trackers.
                cameraSource = new CameraSource.Builder(Context, detector)
                                    .SetFacing(CameraFacing.Back)
                                    .SetRequestedPreviewSize(width, height)
                                    .SetRequestedFps(Settings.Instance.Fps)
                                    .SetAutoFocusEnabled(true)
                                    .Build();

                // Otherwise the camera stays off until a toggle event starts it in
                // Element_OnToggleScanning.
                if (Element.IsScanRightAway)
                {
                    preview.Start(cameraSource, graphicOverlay);
                }

                // The factory also subscribed to this event in its constructor, so each toggle
                // both flips its scanning flag and reaches the handler here.
                Element.OnToggleScanning += Element_OnToggleScanning;
            }
        }

        /// <summary>
        /// Starts from AllFormats and ORs in the flag of each entry found in the table, skipping
        /// entries that are not there, such as AllFormats itself. EveryOneD adds all nine
        /// one-dimensional formats at once, and repeated entries change nothing because OR is
        /// idempotent.
        /// </summary>
        public AndroidBarcodes.BarcodeFormat ConvertToAndroid(List<Helpers.BarcodeFormat> barcodeFormat)
        {
            AndroidBarcodes.BarcodeFormat value = AndroidBarcodes.BarcodeFormat.AllFormats;

            var barcodeDictionary = new Dictionary<Helpers.BarcodeFormat, AndroidBarcodes.BarcodeFormat>
            {
                { Helpers.BarcodeFormat.Codabar,AndroidBarcodes.BarcodeFormat.Codabar },
                { Helpers.BarcodeFormat.Pdf417,AndroidBarcodes.BarcodeFormat.Pdf417 },
                { Helpers.BarcodeFormat.QrCode,AndroidBarcodes.BarcodeFormat.QrCode },
                { Helpers.BarcodeFormat.UpcA,AndroidBarcodes.BarcodeFormat.UpcA },
                { Helpers.BarcodeFormat.UpcE,AndroidBarcodes.BarcodeFormat.UpcE },
                { Helpers.BarcodeFormat.DataMatrix,AndroidBarcodes.BarcodeFormat.DataMatrix },
                { Helpers.BarcodeFormat.Code128,AndroidBarcodes.BarcodeFormat.Code128 },
                { Helpers.BarcodeFormat.Code39,AndroidBarcodes.BarcodeFormat.Code39 },
                { Helpers.BarcodeFormat.Code93,AndroidBarcodes.BarcodeFormat.Code93 },
                { Helpers.BarcodeFormat.Ean13,AndroidBarcodes.BarcodeFormat.Ean13 },
                { Helpers.BarcodeFormat.Ean8,AndroidBarcodes.BarcodeFormat.Ean8 },
                { Helpers.BarcodeFormat.Itf,AndroidBarcodes.BarcodeFormat.Itf },
                { Helpers.BarcodeFormat.EveryOneD,AndroidBarcodes.BarcodeFormat.Codabar | AndroidBarcodes.BarcodeFormat.Code128 | AndroidBarcodes.BarcodeFormat.Code39 | AndroidBarcodes.BarcodeFormat.Code93 | AndroidBarcodes.BarcodeFormat.Ean13 | AndroidBarcodes.BarcodeFormat.Ean8 | AndroidBarcodes.BarcodeFormat.Itf | AndroidBarcodes.BarcodeFormat.UpcA | AndroidBarcodes.BarcodeFormat.UpcE }
            };

            foreach (var item in barcodeFormat)
            {
                if (barcodeDictionary.ContainsKey(item))
                {
                    value |= barcodeDictionary[item];
                }
            }

            return value;
        }

        /// <summary>
        /// Marks the scanner closed and hides the layout through the factory, then stops the
        /// camera. The detector and camera source stay alive, so a later toggle can restart the
        /// preview.
        /// </summary>
        private void ExitButton_Click(object sender, System.EventArgs e)
        {
            graphicBarcodeTrackerFactory.OnScannerClosed();
            preview.Stop();
        }

        void Element_OnToggleScanning(object sender, System.EventArgs e)
        {
            System.Console.WriteLine("OnToggleScanning");
            // The camera is started only when it is stopped. Toggling scanning off leaves the
            // camera running and only clears the factory's flag.
            if (!preview.isAlive)
                preview.Start(cameraSource, graphicOverlay);
        }

        void ButtonFlash_Click(object sender, System.EventArgs e)
        {
            try
            {
                // This is null when the reflection lookup finds no Camera field, and the tap then
                // does nothing.
                var camera = CameraInfo.GetCamera(cameraSource);
                if (camera != null)
                {
                    var cameraParams = camera.GetParameters();
                    // Any mode other than torch, including none at all, switches the torch on.
                    if (cameraParams.FlashMode == "torch")
                    {
                        cameraParams.FlashMode = "off";
                    }
                    else
                    {
                        cameraParams.FlashMode = "torch";
                    }

                    // The focus mode is chosen from the supported list in this order before the
                    // whole parameter set is written back. If none of the three is supported, the
                    // mode read from the camera is kept.
                    if (cameraParams.SupportedFocusModes.Contains("continuous-picture"))
                    {
                        cameraParams.FocusMode = "continuous-picture";
                    }
                    else if (cameraParams.SupportedFocusModes.Contains("continuous-video"))
                    {
                        cameraParams.FocusMode = "continuous-video";
                    }
                    else if (cameraParams.SupportedFocusModes.Contains("auto"))
                    {
                        cameraParams.FocusMode = "auto";
                    }

                    camera.SetParameters(cameraParams);
                }
            }
            catch (System.Exception ex)
            {
                // Errors while reading or writing the parameters are reported to App Center
                // instead of leaving the click handler.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The camera source, detector and beep player are released only on explicit disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                cameraSource?.Release();
                cameraSource?.Dispose();

                detector?.Release();
                detector?.Dispose();

                _playerBeep?.Release();
            }

            base.Dispose(disposing);
        }
    }
}
