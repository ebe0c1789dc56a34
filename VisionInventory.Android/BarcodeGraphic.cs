/*
 * Draws one detected barcode on the camera overlay as a white outline around its box, with a white
 * label strip above it that holds the raw value in black text. A tracker hands over the latest
 * barcode through UpdateBarcode, which asks for a redraw. The overlay later calls Draw, which maps
 * the box from camera coordinates to view coordinates before painting.
 */
using System;
using Android.Gms.Vision.Barcodes;
using Android.Graphics;

namespace VisionInventory.Droid
{
    //It handles drawing a Barcode bounding box onto the barcode overlay.
    // Android Vision API doesn't include any UI code in it and we're responsible for drawing things like rectangles and text around the barcodes.
    class BarcodeGraphic : GraphicOverlay.Graphic
    {
        public int Id { get; set; }

        private Paint rectPaint;
        private Paint barcodePaint;
        private Barcode barcode;
        private float TEXT_SIZE = 50.0f;

        private Paint labelPaint;
        private float STROKE_WIDTH = 3.0f;
        /// <summary>
        /// This is static, so all instances share it and each new graphic moves it one step through
        /// the four choices: 0 becomes 1, then 2, then 3, then back to 0.
        /// </summary>
        private static int mCurrentColorIndex;
        Color[] COLOR_CHOICES = {
                Color.White,
                Color.Yellow,
                Color.Red,
                Color.Green
                };

        String mMessage = String.Empty;

        public BarcodeGraphic(GraphicOverlay overlay) : base(overlay)
        {

            mCurrentColorIndex = (mCurrentColorIndex + 1) % COLOR_CHOICES.Length;

            Color selectedColor = COLOR_CHOICES[mCurrentColorIndex];

            rectPaint = new Paint();
            rectPaint.Color = Color.White;
            rectPaint.SetStyle(Paint.Style.Stroke);
            rectPaint.StrokeWidth = 4.0f;



            barcodePaint = new Paint();
            barcodePaint.Color = Color.Black;
            barcodePaint.TextSize = 54.0f;

            labelPaint = new Paint();
            labelPaint.Color = Color.White;
            labelPaint.SetStyle(Paint.Style.Fill);
        }


        //Updates the barcode instance from the detection tracker.
        public void UpdateBarcode(Barcode barcode, String message, int colorIndex)
        {
            Console.WriteLine("Barcode Format: {0}", barcode.Format);
            Console.WriteLine("Value Format: {0}", barcode.ValueFormat);
            this.mMessage = message;
            this.barcode = barcode;

            // Painting happens later, when the overlay redraws, and Draw reads the barcode stored
            // just above.
            PostInvalidate();
        }

        public override void Draw(Canvas canvas)
        {

            // Nothing is drawn until UpdateBarcode has supplied a barcode.
            if (barcode == null)
            {
                return;
            }
            // The bounding box is in camera frame pixels, and the overlay's TranslateX and
            // TranslateY map each edge into view space.
            RectF rect = new RectF(barcode.BoundingBox);
            rect.Left = TranslateX(rect.Left);
            rect.Top = TranslateY(rect.Top);
            rect.Right = TranslateX(rect.Right);
            rect.Bottom = TranslateY(rect.Bottom);
            canvas.DrawRect(rect, this.rectPaint);


            float textWidth = barcodePaint.MeasureText(barcode.RawValue);

            // With the sizes above, the strip is 50 + 3 * 2 = 56 pixels tall and sits on the
            // outline's top edge. It runs from three pixels left of the outline to the text width
            // plus six.
            float lineHeight = TEXT_SIZE + STROKE_WIDTH * 2;

            canvas.DrawRect(rect.Left - STROKE_WIDTH,
                    rect.Top - lineHeight,
                    rect.Left + textWidth + STROKE_WIDTH * 2,
                    rect.Top,
                    labelPaint);

            // The text baseline sits three pixels above the outline, so the glyphs land inside the
            // strip.
            canvas.DrawText(barcode.RawValue, rect.Left, rect.Top - STROKE_WIDTH, barcodePaint);
        }
    }
}
