using Android.Content;
using Android.Gms.Vision;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace VisionInventory.Droid
{
    /// <summary>
    /// Shows the camera's frames and tells the trackers which part of the frame the user sees.
    /// </summary>
    public class CameraSourcePreview : ViewGroup
    {
        private CameraSource mCameraSource;
        private GraphicOverlay mOverlay;

        public PreviewSurfaceView mSurfaceView;

        /// <summary>
        /// True while the camera is running.
        /// </summary>
        public bool isAlive;

        public CameraSourcePreview(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            mSurfaceView = new PreviewSurfaceView(context);
            AddView(mSurfaceView);
        }

        public void Start(CameraSource cameraSource, GraphicOverlay overlay)
        {
            mCameraSource = cameraSource;
            mOverlay = overlay;
            mCameraSource.Start(mSurfaceView.Holder);

            // The whole frame is on show, so a barcode anywhere in it may be reported.
            var size = mCameraSource.PreviewSize;
            mSurfaceView._clipBounds = new Rect(0, 0, size.Width, size.Height);
            mOverlay?.SetCameraInfo(size.Width, size.Height, mCameraSource.CameraFacing);
            isAlive = true;
        }

        public void Stop()
        {
            mCameraSource?.Stop();
            // Nothing is on show while stopped, so no barcode meets the bounds.
            mSurfaceView._clipBounds = new Rect();
            isAlive = false;
        }

        /// <summary>
        /// The surface the frames are drawn on.
        /// </summary>
        public class PreviewSurfaceView : SurfaceView
        {
            /// <summary>
            /// The part of the camera frame on show, in camera-frame coordinates.
            /// </summary>
            public Rect _clipBounds = new Rect();

            public PreviewSurfaceView(Context context) : base(context)
            {
            }
        }
    }
}
