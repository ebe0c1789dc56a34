/*
 * Creates a tracker for each barcode the multiprocessor reports and holds the state they share:
 * the scanning flag, the preview, the Forms element, the layout and the beep player. Each change
 * of the flag is reported to the element as a ScannerStatusModel with Connected or Disconnected,
 * together with whether the camera view is hidden. The flag starts from isScanRightAway and is
 * flipped by the element's toggle event or by a tracker. OnScannerClosed clears it.
 */
using System;
using Android.Content;
using Android.Gms.Vision;
using Android.Media;
using Android.Widget;
using VisionInventory.Models;
using VisionInventory.Views;
using ViewStates = Android.Views.ViewStates;

namespace VisionInventory.Droid
{
    public class GraphicBarcodeTrackerFactory : Java.Lang.Object, Android.Gms.Vision.MultiProcessor.IFactory
    {
        public CameraSourcePreview _cameraSourcePreview;
        public CameraPreview _cameraPreview;
        public bool isScanning;
        public RelativeLayout _layout;
        public MediaPlayer _playerBeep;
        public MediaPlayer _playerCaution;
        public bool _isContinuousScanning;
        public bool _isScanRightAway;

        public GraphicBarcodeTrackerFactory(GraphicOverlay overlay, CameraSourcePreview cameraSourcePreview, CameraPreview cameraPreview, RelativeLayout layout, MediaPlayer playerBeep, bool continuousScanning, bool isScanRightAway)
        {
            Overlay = overlay;
            _cameraSourcePreview = cameraSourcePreview;
            _cameraPreview = cameraPreview;
            _layout = layout;
            _playerBeep = playerBeep;
            _isContinuousScanning = continuousScanning;
            _isScanRightAway = isScanRightAway;

            // Each toggle flips the flag here, while the renderer starts the camera on the same
            // event.
            _cameraPreview.OnToggleScanning += _cameraPreview_OnToggleScanning;

            // Scanning right away turns the flag on, shows the layout and reports Connected.
            // Otherwise the flag is off, the layout is Gone, and the report is Disconnected with
            // the camera view hidden.
            if (_isScanRightAway)
            {
                isScanning = true;
                _layout.Visibility = ViewStates.Visible;
                _cameraPreview.OnScannerStatusChanged(new ScannerStatusModel()
                {
                    Status = ScannerStatus.Connected.ToString(),
                    IsCameraViewHide = false
                });
            }
            else
            {
                isScanning = false;
                _layout.Visibility = ViewStates.Gone;
                _cameraPreview.OnScannerStatusChanged(new ScannerStatusModel()
                {
                    Status = ScannerStatus.Disconnected.ToString(),
                    IsCameraViewHide = true
                });
            }
        }

        void _cameraPreview_OnToggleScanning(object sender, System.EventArgs e)
        {
            OnToggleScanningChanged();
        }

        public void OnToggleScanningChanged()
        {
            // Turning scanning off keeps the layout visible and reports the view as shown. Turning
            // it on also makes the layout visible again after the constructor or a close hid it.
            if (isScanning)
            {
                isScanning = false;
                System.Console.WriteLine("Off Scanning");
                _cameraPreview.OnScannerStatusChanged(new ScannerStatusModel()
                {
                    Status = ScannerStatus.Disconnected.ToString(),
                    IsCameraViewHide = false
                });
            }
            else
            {
                isScanning = true;
                System.Console.WriteLine("On Scanning");
                _cameraPreview.OnScannerStatusChanged(new ScannerStatusModel()
                {
                    Status = ScannerStatus.Connected.ToString(),
                    IsCameraViewHide = false
                });
                _layout.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Called by the exit button and by trackers when scanning is not continuous. It hides the
        /// layout as Invisible, which keeps its space, unlike Gone at start-up.
        /// </summary>
        public void OnScannerClosed()
        {
            isScanning = false;
            System.Console.WriteLine("Off Scanning");
            _cameraPreview.OnScannerStatusChanged(new ScannerStatusModel()
            {
                Status = ScannerStatus.Disconnected.ToString(),
                IsCameraViewHide = true
            });
            _layout.Visibility = ViewStates.Invisible;
        }

        public GraphicOverlay Overlay { get; private set; }

        /// <summary>
        /// Called once for each newly seen barcode. Each tracker gets its own graphic but shares
        /// this factory's state.
        /// </summary>
        public Android.Gms.Vision.Tracker Create(Java.Lang.Object item)
        {
            return new GraphicBarcodeTracker(Overlay, this);
        }
    }
}
