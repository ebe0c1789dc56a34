// Device stand-in for Google Play Services Vision: the camera and detector are a device and decode
// no images. What the camera sees in a frame is handed to Capture; the detector keeps the barcodes
// of the formats it was built for and hands them to its processor, which gives each tracked item
// its own tracker, as the real MultiProcessor does.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Gms.Common.Images
{
    public class Size : Java.Lang.Object
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }
    }
}

namespace Android.Gms.Vision
{
    public enum CameraFacing
    {
        Back = 0,
        Front = 1
    }

    public class Frame : Java.Lang.Object
    {
        static int lastId;

        /// <summary>
        /// A frame in which the camera sees these items.
        /// </summary>
        public Frame(IEnumerable<Java.Lang.Object> seen)
        {
            Seen = seen.ToList();
            FrameMetadata = new Metadata { Id = ++lastId };
        }

        public IReadOnlyList<Java.Lang.Object> Seen { get; }

        public Metadata FrameMetadata { get; }

        public class Metadata : Java.Lang.Object
        {
            public int Id { get; set; }
        }
    }

    public abstract class Detector : Java.Lang.Object
    {
        IProcessor processor;

        public void SetProcessor(IProcessor value) => processor = value;

        public virtual void Release() => processor?.Release();

        /// <summary>
        /// Keys are tracking ids: the same value seen again keeps its id.
        /// </summary>
        public void ReceiveFrame(Frame frame)
        {
            var detected = new SparseArray();
            foreach (var item in Detect(frame))
                detected.Put(TrackingId(item), item);
            processor?.ReceiveDetections(new Detections(detected, frame.FrameMetadata));
        }

        protected abstract IEnumerable<Java.Lang.Object> Detect(Frame frame);

        protected abstract int TrackingId(Java.Lang.Object item);

        public interface IProcessor
        {
            void ReceiveDetections(Detections detections);

            void Release();
        }

        public class Detections : Java.Lang.Object
        {
            public Detections(SparseArray detectedItems, Frame.Metadata frameMetadata)
            {
                DetectedItems = detectedItems;
                FrameMetadata = frameMetadata;
            }

            public SparseArray DetectedItems { get; }

            public Frame.Metadata FrameMetadata { get; }
        }
    }

    public abstract class Tracker : Java.Lang.Object
    {
        public virtual void OnNewItem(int idValue, Java.Lang.Object item) { }

        public virtual void OnUpdate(Detector.Detections detections, Java.Lang.Object item) { }

        public virtual void OnMissing(Detector.Detections detections) { }

        public virtual void OnDone() { }
    }

    public class MultiProcessor : Java.Lang.Object, Detector.IProcessor
    {
        readonly IFactory factory;
        readonly Dictionary<int, Tracker> trackers = new Dictionary<int, Tracker>();

        MultiProcessor(IFactory factory) => this.factory = factory;

        public void ReceiveDetections(Detector.Detections detections)
        {
            var items = detections.DetectedItems;
            var ids = Enumerable.Range(0, items.Size()).Select(items.KeyAt).ToList();
            // In this stub a tracker whose id is absent from a frame gets OnDone at once, and
            // OnMissing is never called. The real MultiProcessor calls OnMissing first. It ends
            // the tracker only after the item has been missing for more frames than its maximum
            // gap, which is three by default.
            foreach (var gone in trackers.Keys.Except(ids).ToList())
            {
                trackers[gone].OnDone();
                trackers.Remove(gone);
            }
            foreach (var id in ids)
            {
                var item = items.Get(id);
                if (item == null)
                    continue;
                if (!trackers.TryGetValue(id, out var tracker))
                {
                    tracker = trackers[id] = factory.Create(item);
                    tracker.OnNewItem(id, item);
                }
                tracker.OnUpdate(detections, item);
            }
        }

        public void Release()
        {
            foreach (var tracker in trackers.Values)
                tracker.OnDone();
            trackers.Clear();
        }

        public interface IFactory
        {
            Tracker Create(Java.Lang.Object item);
        }

        public class Builder : Java.Lang.Object
        {
            readonly IFactory factory;

            public Builder(IFactory factory) => this.factory = factory;

            public MultiProcessor Build() => new MultiProcessor(factory);
        }
    }

    public class CameraSource : Java.Lang.Object
    {
        readonly Detector detector;
        Android.Hardware.Camera camera;

        CameraSource(Detector detector) => this.detector = detector;

        /// <summary>
        /// The camera source whose preview is running on this device, or null.
        /// </summary>
        public static CameraSource Running { get; private set; }

        public CameraFacing CameraFacing { get; private set; }

        public Android.Gms.Common.Images.Size PreviewSize { get; private set; }

        public float RequestedFps { get; private set; }

        public bool AutoFocusEnabled { get; private set; }

        /// <summary>
        /// This stub ignores the surface holder and draws nothing. The real camera source shows its
        /// preview on that surface.
        /// </summary>
        public CameraSource Start(ISurfaceHolder surfaceHolder)
        {
            camera ??= Android.Hardware.Camera.Open();
            Running = this;
            return this;
        }

        public void Stop()
        {
            camera = null;
            if (Running == this)
                Running = null;
        }

        public void Release() => Stop();

        /// <summary>
        /// The camera takes a frame in which it sees these items and hands it to the detector.
        /// </summary>
        public void Capture(params Java.Lang.Object[] seen)
        {
            if (camera == null)
                throw new InvalidOperationException("The camera is not started");
            detector.ReceiveFrame(new Frame(seen));
        }

        public class Builder : Java.Lang.Object
        {
            readonly CameraSource source;

            public Builder(Context context, Detector detector) => source = new CameraSource(detector);

            public Builder SetFacing(CameraFacing facing)
            {
                source.CameraFacing = facing;
                return this;
            }

            public Builder SetRequestedPreviewSize(int width, int height)
            {
                source.PreviewSize = new Android.Gms.Common.Images.Size(width, height);
                return this;
            }

            public Builder SetRequestedFps(float fps)
            {
                source.RequestedFps = fps;
                return this;
            }

            public Builder SetAutoFocusEnabled(bool autoFocusEnabled)
            {
                source.AutoFocusEnabled = autoFocusEnabled;
                return this;
            }

            public CameraSource Build() => source;
        }
    }
}

namespace Android.Gms.Vision.Barcodes
{
    [Flags]
    public enum BarcodeFormat
    {
        AllFormats = 0,
        Code128 = 1,
        Code39 = 2,
        Code93 = 4,
        Codabar = 8,
        DataMatrix = 16,
        Ean13 = 32,
        Ean8 = 64,
        Itf = 128,
        QrCode = 256,
        UpcA = 512,
        UpcE = 1024,
        Pdf417 = 2048,
        AztecCode = 4096
    }

    public class Barcode : Java.Lang.Object
    {
        public string RawValue { get; set; }

        public BarcodeFormat Format { get; set; }

        public int ValueFormat { get; set; }

        public Android.Graphics.Rect BoundingBox { get; set; } = new Android.Graphics.Rect();
    }

    public class BarcodeDetector : Detector
    {
        readonly Dictionary<string, int> trackingIds = new Dictionary<string, int>();

        BarcodeDetector(BarcodeFormat formats) => Formats = formats;

        /// <summary>
        /// The formats it reads; AllFormats reads every format.
        /// </summary>
        public BarcodeFormat Formats { get; }

        protected override IEnumerable<Java.Lang.Object> Detect(Frame frame) =>
            frame.Seen.OfType<Barcode>().Where(b => Formats == BarcodeFormat.AllFormats || (Formats & b.Format) != 0);

        protected override int TrackingId(Java.Lang.Object item)
        {
            var barcode = (Barcode)item;
            if (!trackingIds.TryGetValue(barcode.RawValue, out var id))
                trackingIds[barcode.RawValue] = id = trackingIds.Count;
            return id;
        }

        public class Builder : Java.Lang.Object
        {
            BarcodeFormat formats = BarcodeFormat.AllFormats;

            public Builder(Context context) { }

            public Builder SetBarcodeFormats(BarcodeFormat value)
            {
                formats = value;
                return this;
            }

            public BarcodeDetector Build() => new BarcodeDetector(formats);
        }
    }
}
