/*
 * Tracks one barcode for the Vision multiprocessor. When the shared scanning flag is on and a
 * detected barcode overlaps the preview surface's clip bounds, it reports the value and format to
 * the Forms CameraPreview and shows the barcode graphic. It then gives beep or vibration feedback
 * according to Settings, holds for the configured time and removes the graphic. The factory
 * supplies the flag, the preview, the beep player and the element's continuous-scanning choice.
 */
using Android.Content;
using Android.Gms.Vision;
using Android.Runtime;
using Java.Lang;
using System.Threading;
using Android.Gms.Vision.Barcodes;
using Android.OS;
using Xamarin.Forms;
using Android.Media;
using VisionInventory.Views;

namespace VisionInventory.Droid
{
    //Every time the detector detects a unique barcode, the tracker creates a new BarcodeGraphic too.
    // The tracker is also responsible for repositioning its graphic counterpart when it moves in the live camera feed.
    public class GraphicBarcodeTracker : Tracker
    {
        private GraphicOverlay mOverlay;
        private BarcodeGraphic mBarcodeGraphic;
        private GraphicBarcodeTrackerFactory _graphicBarcodeTrackerFactory;
        Vibrator vibrator = (Vibrator)Android.App.Application.Context.GetSystemService(Context.VibratorService);

        readonly AutoResetEvent resetEvent = new AutoResetEvent(true);

        public GraphicBarcodeTracker(GraphicOverlay overlay, GraphicBarcodeTrackerFactory graphicBarcodeTrackerFactory)
        {
            mOverlay = overlay;
            mBarcodeGraphic = new BarcodeGraphic(overlay);
            _graphicBarcodeTrackerFactory = graphicBarcodeTrackerFactory;
        }

        public override void OnNewItem(int idValue, Java.Lang.Object item)
        {
            // Only the id is stored; nothing shows until OnUpdate accepts the barcode.
            mBarcodeGraphic.Id = idValue;
            System.Console.WriteLine("------------------------{0}", idValue);
        }

        public override void OnUpdate(Detector.Detections detections, Java.Lang.Object item)
        {
            // The factory clears this flag on a toggle or a close, and any update that arrives
            // while it is off is dropped.
            if (!_graphicBarcodeTrackerFactory.isScanning)
            {
                System.Console.WriteLine("Scanning Skip : isScanning");
                return;
            }
            // With a single detection, the tracked item itself is checked against the preview's
            // clip bounds.
            if (detections.DetectedItems.Size() == 1)
            {
                if ((item as Barcode).BoundingBox.Intersect(_graphicBarcodeTrackerFactory._cameraSourcePreview.mSurfaceView._clipBounds))
                {
                    ScannedBarcode(item as Barcode);
                }

            }
            else if (detections.DetectedItems.Size() > 1)
            {
                System.Console.WriteLine("================{0}, {1}", detections.DetectedItems.Size(), detections.FrameMetadata.Id);
                // The first barcode inside the clip bounds is reported, then the collection is
                // cleared. That drops Size() to zero and ends the loop, so at most one barcode per
                // frame is reported.
                for (int i = 0; i < detections.DetectedItems.Size(); i++)
                {
                    int key = detections.DetectedItems.KeyAt(i);
                    Barcode barcode = detections.DetectedItems.Get(key) as Barcode;
                    System.Console.WriteLine("================{0}", barcode.RawValue);
                    if (barcode.BoundingBox.Intersect(_graphicBarcodeTrackerFactory._cameraSourcePreview.mSurfaceView._clipBounds))
                    {
                        ScannedBarcode(barcode);
                        detections.DetectedItems.Clear();
                        System.Console.WriteLine("------------------- Clear -----------------");
                    }
                }
            }
        }
        public void ScannedBarcode(Barcode barcode)
        {
            _graphicBarcodeTrackerFactory._cameraPreview.OnBarcodeDetected(new ScannedResult(barcode.RawValue, barcode.Format.ToString()));
            mOverlay.Add(mBarcodeGraphic);
            mBarcodeGraphic
                .UpdateBarcode(barcode.JavaCast<Barcode>(), string.Empty, 1);

            #region BarcodeOption
            // OnUpdate only gets here while scanning is on, so this toggle turns scanning off
            // after the first hit.
            if (Helpers.Settings.Instance.IsContinuousScan == false)
            {
                _graphicBarcodeTrackerFactory.OnToggleScanningChanged();
            }

            if (Helpers.Settings.Instance.IsScanBeep)
            {
                _graphicBarcodeTrackerFactory._playerBeep.Start();
            }

            if (Helpers.Settings.Instance.IsScanVibrate)
            {
                vibrator.Vibrate(500);
            }

            // Blocks the calling thread for the configured number of seconds, for example 2 gives
            // 2000 ms, and the graphic stays on the overlay for that long.
            System.Threading.Thread.Sleep(Helpers.Settings.Instance.ScannerCoutinueTime * 1000);
            #endregion

            mOverlay.Remove(mBarcodeGraphic);

            // This checks the element's IsContinuousScanning as captured when the factory was
            // made, not the Settings value above. The close changes views, so it is posted to the
            // main thread.
            if (!_graphicBarcodeTrackerFactory._isContinuousScanning)
            {
                System.Console.WriteLine("Scanning Skip : _isContinuousScanning");
                Device.BeginInvokeOnMainThread(() =>
                {
                    _graphicBarcodeTrackerFactory.OnScannerClosed();
                });
            }
        }
    }
}
