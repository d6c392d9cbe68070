// Stand-in for Android.Graphics (and Android.Graphics.Drawables, Android.Graphics.Text): bitmaps with real ARGB
// pixels (PNG through StbImageSharp / StbImageWriteSharp), Color with Android's hue and HSL saturation, Rect, Point,
// Path (points and Approximate), a Canvas that records what is drawn, Paint, and the pixel format enums.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Android.Graphics
{
    public enum Format { Translucent = -3 }

    public enum ImageFormatType { Rgba8888 = 1 }

    public struct Color
    {
        private readonly int argb;
        public Color(int argb) { this.argb = argb; }

        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;
        public int ToArgb() => argb;

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(alpha << 24 | red << 16 | green << 8 | blue);
        public static Color Rgb(int red, int green, int blue) => Argb(255, red, green, blue);

        /// <summary>Hexcone hue in [0, 360]: 0 for a grey, 360 (not 0) when red is the maximum and green equals blue.</summary>
        public float GetHue()
        {
            int r = R, g = G, b = B, max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b));
            if (max == min) return 0f;
            float delta = max - min;
            float rn = (max - r) / delta, gn = (max - g) / delta, bn = (max - b) / delta;
            float hue;
            if (r == max) hue = 60f * (6f + bn - gn);
            else if (g == max) hue = 60f * (2f + rn - bn);
            else hue = 60f * (4f + gn - rn);
            if (hue > 360f) hue -= 360f;
            return hue;
        }

        /// <summary>HSL saturation: (max-min)/(max+min), the sum taken as 510-sum above 255; 0 for a grey.</summary>
        public float GetSaturation()
        {
            int max = Math.Max(R, Math.Max(G, B)), min = Math.Min(R, Math.Min(G, B));
            if (max == min) return 0f;
            int sum = max + min;
            if (sum > 255) sum = 510 - sum;
            return (float)(max - min) / sum;
        }

        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Green => new Color(unchecked((int)0xFF00FF00));
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));
        public static Color Yellow => new Color(unchecked((int)0xFFFFFF00));
        public static Color Cyan => new Color(unchecked((int)0xFF00FFFF));
        public static Color Gray => new Color(unchecked((int)0xFF888888));
        public static Color DimGray => new Color(unchecked((int)0xFF696969));
        public static Color Violet => new Color(unchecked((int)0xFFEE82EE));
        public static Color Pink => new Color(unchecked((int)0xFFFFC0CB));
        public static Color Aquamarine => new Color(unchecked((int)0xFF7FFFD4));

        internal string Hex => "#" + argb.ToString("x8");
    }

    public class Matrix : Java.Lang.Object { }

    public class BitmapFactory : Java.Lang.Object { }

    public class Bitmap : Java.Lang.Object
    {
        public enum Config { Argb8888 }

        public enum CompressFormat { Png }

        private int[] pixels;
        public int Width { get; }
        public int Height { get; }

        private Bitmap(int width, int height)
        {
            if (width <= 0 || height <= 0) throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            Width = width;
            Height = height;
            pixels = new int[width * height];
        }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height) => CreateBitmap(source, x, y, width, height, null, false);

        /// <summary>A crop of the source (the matrix is not applied).</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var b = new Bitmap(width, height);
            source.GetPixels(b.pixels, 0, width, x, y, width, height);
            return b;
        }

        /// <summary>
        /// The config and isMutable arguments are ignored, so the copy always keeps ARGB pixels and
        /// can always be written.
        /// </summary>
        public Bitmap Copy(Config config, bool isMutable)
        {
            var b = new Bitmap(Width, Height);
            Array.Copy(pixels, b.pixels, pixels.Length);
            return b;
        }

        private void CheckArea(int x, int y, int width, int height)
        {
            if (x < 0 || y < 0 || width < 0 || height < 0 || x + width > Width || y + height > Height)
                throw new Java.Lang.IllegalArgumentException("x, y, width and height must lie inside the bitmap");
        }

        public int GetPixel(int x, int y) { CheckArea(x, y, 1, 1); return pixels[y * Width + x]; }

        /// <summary>
        /// There is no mutability check, whereas Android throws IllegalStateException when SetPixel
        /// is called on an immutable bitmap.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { CheckArea(x, y, 1, 1); pixels[y * Width + x] = color.ToArgb(); }

        /// <summary>ARGB ints, row after row, each row at offset + row * stride.</summary>
        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            CheckArea(x, y, width, height);
            // The stride is not checked against the width, and an undersized array raises .NET's
            // ArgumentException, whereas Android throws ArrayIndexOutOfBoundsException.
            for (int row = 0; row < height; row++) Array.Copy(this.pixels, (y + row) * Width + x, pixels, offset + row * stride, width);
        }

        /// <summary>Reads Width*Height pixels from the buffer's position, 4 bytes each in memory order R, G, B, A.</summary>
        public void CopyPixelsFromBuffer(Java.Nio.Buffer src)
        {
            var buffer = (Java.Nio.ByteBuffer)src;
            if (buffer.Remaining() < pixels.Length * 4) throw new Java.Lang.RuntimeException("Buffer not large enough for pixels");
            FromRgba(buffer.array, buffer.position);
            buffer.position += pixels.Length * 4;
        }

        private void FromRgba(byte[] rgba, int offset)
        {
            for (int i = 0; i < pixels.Length; i++, offset += 4)
                pixels[i] = rgba[offset + 3] << 24 | rgba[offset] << 16 | rgba[offset + 1] << 8 | rgba[offset + 2];
        }

        internal static Bitmap FromRgba(byte[] rgba, int width, int height)
        {
            var b = new Bitmap(width, height);
            b.FromRgba(rgba, 0);
            return b;
        }

        internal byte[] ToRgba()
        {
            var rgba = new byte[pixels.Length * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                int p = pixels[i];
                rgba[i * 4] = (byte)(p >> 16);
                rgba[i * 4 + 1] = (byte)(p >> 8);
                rgba[i * 4 + 2] = (byte)p;
                rgba[i * 4 + 3] = (byte)(p >> 24);
            }
            return rgba;
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // Format and quality are ignored, so the output is always PNG, and true is returned
            // even when writing fails.
            new StbImageWriteSharp.ImageWriter().WritePng(ToRgba(), Width, Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return true;
        }
    }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;
        public Rect() { }
        public Rect(int left, int top, int right, int bottom) { Set(left, top, right, bottom); }
        public Rect(Rect r) { Set(r.Left, r.Top, r.Right, r.Bottom); }
        public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
        public override string ToString() => "Rect(" + Left + ", " + Top + " - " + Right + ", " + Bottom + ")";
    }

    public class Point : Java.Lang.Object
    {
        public int X, Y;
        public Point() { }
        public Point(int x, int y) { X = x; Y = y; }
        public override string ToString() => "Point(" + X + ", " + Y + ")";
    }

    public class Path : Java.Lang.Object
    {
        /// <summary>
        /// Only moves and straight lines are held; Android's Path also takes curves, arcs and
        /// shapes.
        /// </summary>
        private readonly List<(bool move, float x, float y)> verbs = new List<(bool, float, float)>();

        public void MoveTo(float x, float y) => verbs.Add((true, x, y));
        public void LineTo(float x, float y) => verbs.Add((false, x, y));

        /// <summary>The stand-in phone's view of the path: each move's and line's point, in order.</summary>
        public IEnumerable<(float X, float Y)> Points => verbs.Select(v => (v.x, v.y));

        /// <summary>Triples (fraction of the length, x, y): each move's point and each line's end (a line that ends where it
        /// starts adds none); a path of no length repeats its last point at fraction 1.</summary>
        public float[] Approximate(float acceptableError)
        {
            // acceptableError is ignored, so a negative value is not rejected as Android rejects
            // it, and because there are no curves the result is exact.
            var points = new List<(float length, float x, float y)>();
            float length = 0;
            foreach (var (move, x, y) in verbs)
            {
                if (points.Count == 0 && !move) points.Add((0, 0, 0));
                var last = points.Count > 0 ? points[^1] : default;
                if (!move)
                {
                    if (last.x == x && last.y == y) continue;
                    length += (float)Math.Sqrt((x - last.x) * (x - last.x) + (y - last.y) * (y - last.y));
                }
                points.Add((length, x, y));
            }
            if (points.Count == 0) points.Add((0, 0, 0));
            if (length == 0) { points.Add((1, points[^1].x, points[^1].y)); length = 1; }
            return points.SelectMany(p => new[] { p.length / length, p.x, p.y }).ToArray();
        }

        /// <summary>The path as the phone prints it: "M x,y L x,y ...".</summary>
        public override string ToString() => string.Join(" ", verbs.Select(v => (v.move ? "M" : "L") + Canvas.N(v.x) + "," + Canvas.N(v.y)));
    }

    public class Paint : Java.Lang.Object
    {
        public enum Style { Fill, Stroke }

        private Style style = Style.Fill;
        public Color Color { get; set; } = Color.Black;
        public float StrokeWidth { get; set; }
        public float TextSize { get; set; } = 12f;
        public bool AntiAlias { get; set; }
        public void SetStyle(Style style) { this.style = style; }
        internal string Describe() => "color=" + Color.Hex + " style=" + style + " width=" + Canvas.N(StrokeWidth);
    }

    /// <summary>Records each drawing call as one line in <see cref="Operations"/>, e.g.
    /// "line 10,20 -> 30,40 color=#ffff0000 style=Stroke width=5".</summary>
    public class Canvas : Java.Lang.Object
    {
        public List<string> Operations { get; } = new List<string>();

        internal static string N(float v) => v.ToString("0.##", CultureInfo.InvariantCulture);

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) =>
            Operations.Add("line " + N(startX) + "," + N(startY) + " -> " + N(stopX) + "," + N(stopY) + " " + paint.Describe());
        public void DrawCircle(float cx, float cy, float radius, Paint paint) =>
            Operations.Add("circle " + N(cx) + "," + N(cy) + " r=" + N(radius) + " " + paint.Describe());
        public void DrawText(string text, float x, float y, Paint paint) =>
            Operations.Add("text '" + text + "' at " + N(x) + "," + N(y) + " size=" + N(paint.TextSize) + " " + paint.Describe());
        public void DrawRect(float left, float top, float right, float bottom, Paint paint) =>
            Operations.Add("rect " + N(left) + "," + N(top) + " - " + N(right) + "," + N(bottom) + " " + paint.Describe());
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }

    public class ColorDrawable : Drawable
    {
        /// <summary>
        /// The colour is ignored, so this drawable paints nothing.
        /// </summary>
        public ColorDrawable(Android.Graphics.Color color) { }
    }
}

namespace Android.Graphics.Text { public class MeasuredText : Java.Lang.Object { } }

namespace StandIn
{
    /// <summary>PNG files for the stand-in phone (a screen image): decoded to RGBA bytes or a Bitmap, and saved.</summary>
    public static class Png
    {
        public static byte[] LoadRgba(string path, out int width, out int height)
        {
            using var stream = File.OpenRead(path);
            var image = StbImageSharp.ImageResult.FromStream(stream, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            width = image.Width;
            height = image.Height;
            return image.Data;
        }

        public static Android.Graphics.Bitmap Load(string path) => Android.Graphics.Bitmap.FromRgba(LoadRgba(path, out int w, out int h), w, h);

        public static void Save(Android.Graphics.Bitmap bitmap, Stream stream) => bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, stream);
    }
}
