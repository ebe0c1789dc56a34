// Stand-in for Mono.Android's Android.Graphics: colours, paints and rectangles with Android's
// rules; a canvas that takes drawing calls on a device with no screen.
namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) => ToArgb = argb;

        public int ToArgb { get; }

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Green => new Color(unchecked((int)0xFF00FF00));
        public static Color Yellow => new Color(unchecked((int)0xFFFFFF00));
    }

    public class Paint : Java.Lang.Object
    {
        public enum Style
        {
            Fill,
            Stroke,
            FillAndStroke
        }

        public Color Color { get; set; } = Color.Black;

        public float StrokeWidth { get; set; }

        public float TextSize { get; set; } = 12;

        public Style PaintStyle { get; private set; }

        public void SetStyle(Style style) => PaintStyle = style;

        // Without fonts, each character is taken as half the text size wide.
        public float MeasureText(string text) => (text?.Length ?? 0) * TextSize / 2;
    }

    /// <summary>
    /// Each draw call in this stub does nothing and returns at once, unlike Android's Canvas, which
    /// renders the rectangle or text into its bitmap with the given paint.
    /// </summary>
    public class Canvas : Java.Lang.Object
    {
        public void DrawRect(RectF rect, Paint paint)
        {
        }

        public void DrawRect(float left, float top, float right, float bottom, Paint paint)
        {
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
        }
    }

    public class Rect : Java.Lang.Object
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public Rect() { }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public bool IsEmpty => Left >= Right || Top >= Bottom;

        /// <summary>
        /// As on Android: true when the two meet, and this rectangle becomes the overlap; false
        /// leaves it unchanged.
        /// </summary>
        public bool Intersect(Rect r)
        {
            if (Left < r.Right && r.Left < Right && Top < r.Bottom && r.Top < Bottom)
            {
                if (Left < r.Left) Left = r.Left;
                if (Top < r.Top) Top = r.Top;
                if (Right > r.Right) Right = r.Right;
                if (Bottom > r.Bottom) Bottom = r.Bottom;
                return true;
            }
            return false;
        }

        public override string ToString() => $"Rect({Left}, {Top} - {Right}, {Bottom})";
    }

    public class RectF : Java.Lang.Object
    {
        public float Left;
        public float Top;
        public float Right;
        public float Bottom;

        public RectF(Rect r)
        {
            Left = r.Left;
            Top = r.Top;
            Right = r.Right;
            Bottom = r.Bottom;
        }
    }
}
