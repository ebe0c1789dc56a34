using System.Collections.Generic;
using Android.Content;
using Android.Gms.Vision;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace VisionInventory.Droid
{
    /// <summary>
    /// Draws graphics over the camera preview. Graphics give positions in camera-frame
    /// coordinates; TranslateX/Y scale them to the view.
    /// </summary>
    public class GraphicOverlay : View
    {
        private readonly object mLock = new object();
        private readonly HashSet<Graphic> mGraphics = new HashSet<Graphic>();
        private int mPreviewWidth;
        private int mPreviewHeight;
        private float mWidthScaleFactor = 1.0f;
        private float mHeightScaleFactor = 1.0f;
        private CameraFacing mFacing = CameraFacing.Back;

        public GraphicOverlay(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void Add(Graphic graphic)
        {
            lock (mLock)
            {
                mGraphics.Add(graphic);
            }
            PostInvalidate();
        }

        public void Remove(Graphic graphic)
        {
            lock (mLock)
            {
                mGraphics.Remove(graphic);
            }
            PostInvalidate();
        }

        /// <summary>
        /// The size of the camera frames and the side they come from, which the scaling needs.
        /// </summary>
        public void SetCameraInfo(int previewWidth, int previewHeight, CameraFacing facing)
        {
            lock (mLock)
            {
                mPreviewWidth = previewWidth;
                mPreviewHeight = previewHeight;
                mFacing = facing;
            }
            PostInvalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            lock (mLock)
            {
                if (mPreviewWidth != 0 && mPreviewHeight != 0)
                {
                    mWidthScaleFactor = (float)Width / mPreviewWidth;
                    mHeightScaleFactor = (float)Height / mPreviewHeight;
                }

                foreach (var graphic in mGraphics)
                {
                    graphic.Draw(canvas);
                }
            }
        }

        /// <summary>
        /// One item drawn over the preview, such as a barcode's box.
        /// </summary>
        public abstract class Graphic
        {
            private readonly GraphicOverlay mOverlay;

            public Graphic(GraphicOverlay overlay)
            {
                mOverlay = overlay;
            }

            public abstract void Draw(Canvas canvas);

            /// <summary>
            /// A front camera's frame is mirrored, so x is counted from the right edge.
            /// </summary>
            public float TranslateX(float x)
            {
                float scaled = x * mOverlay.mWidthScaleFactor;
                return mOverlay.mFacing == CameraFacing.Front ? mOverlay.Width - scaled : scaled;
            }

            public float TranslateY(float y)
            {
                return y * mOverlay.mHeightScaleFactor;
            }

            public void PostInvalidate()
            {
                mOverlay.PostInvalidate();
            }
        }
    }
}
