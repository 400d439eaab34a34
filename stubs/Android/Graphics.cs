// Stand-in for Mono.Android's Android.Graphics and Android.Graphics.Drawables: colours, paints and paths keep their
// values; nothing is ever drawn (there is no screen), so a canvas takes the calls and does nothing.
using System;
using System.Globalization;

namespace Android.Graphics
{
    /// <summary>An ARGB colour.</summary>
    public struct Color
    {
        public static readonly Color Black = new Color(0, 0, 0);
        public static readonly Color White = new Color(255, 255, 255);
        public static readonly Color Gray = new Color(136, 136, 136);
        public static readonly Color Red = new Color(255, 0, 0);
        public static readonly Color DarkRed = new Color(139, 0, 0);
        public static readonly Color DarkBlue = new Color(0, 0, 139);
        public static readonly Color Transparent = new Color(0, 0, 0, 0);

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public Color(int argb) : this((argb >> 16) & 0xff, (argb >> 8) & 0xff, argb & 0xff, (argb >> 24) & 0xff)
        {
        }

        public byte A { get; }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        public int ToArgb()
        {
            return A << 24 | R << 16 | G << 8 | B;
        }

        /// <summary>#RGB, #ARGB, #RRGGBB or #AARRGGBB.</summary>
        public static Color ParseColor(string colorString)
        {
            var hex = colorString.TrimStart('#');
            if (hex.Length <= 4)
            {
                // Short forms are widened by doubling each digit, so "#f80" becomes "ff8800";
                // Android's ParseColor accepts only six or eight digits and colour names, and
                // throws on these.
                hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => new string(c, 2)));
            }
            var value = uint.Parse(hex, NumberStyles.HexNumber);
            return new Color((int)(hex.Length == 6 ? value | 0xff000000 : value));
        }

        public static implicit operator int(Color color)
        {
            return color.ToArgb();
        }

        public override string ToString()
        {
            return "#" + ToArgb().ToString("X8");
        }
    }

    /// <summary>Flags of a paint.</summary>
    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1
    }

    /// <summary>How text and shapes would be painted.</summary>
    public class Paint : Java.Lang.Object
    {
        public Paint()
        {
        }

        public Paint(PaintFlags flags)
        {
            Flags = flags;
        }

        public PaintFlags Flags { get; set; }

        public Color Color { get; set; }

        public float StrokeWidth { get; set; }

        public float TextSize { get; set; }
    }

    /// <summary>A shape made of lines.</summary>
    public class Path : Java.Lang.Object
    {
        /// <summary>
        /// These calls record nothing in this stub, unlike Android, where a path keeps its contours
        /// for drawing.
        /// </summary>
        public void MoveTo(float x, float y)
        {
        }

        public void LineTo(float x, float y)
        {
        }

        public void Close()
        {
        }
    }

    /// <summary>A rectangle.</summary>
    public class Rect : Java.Lang.Object
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>Would draw on a view; there is no screen, so the calls do nothing.</summary>
    public class Canvas : Java.Lang.Object
    {
        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
        }

        public void DrawRect(float left, float top, float right, float bottom, Paint paint)
        {
        }

        public void DrawPath(Path path, Paint paint)
        {
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
        }
    }

    /// <summary>Style of a typeface.</summary>
    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2
    }

    /// <summary>A font.</summary>
    public class Typeface : Java.Lang.Object
    {
        public static readonly Typeface Default = new Typeface(TypefaceStyle.Normal);
        public static readonly Typeface DefaultBold = new Typeface(TypefaceStyle.Bold);

        private Typeface(TypefaceStyle style)
        {
            Style = style;
        }

        public TypefaceStyle Style { get; }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>A drawable resource or colour (only its name is kept).</summary>
    public class Drawable : Java.Lang.Object
    {
        public Drawable()
        {
        }

        internal Drawable(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public ICallback Callback { get; set; }

        public interface ICallback
        {
        }

        public override string ToString()
        {
            return Name ?? base.ToString();
        }
    }

    /// <summary>A plain colour.</summary>
    public class ColorDrawable : Drawable
    {
        /// <summary>
        /// The drawable's Name is the colour's #AARRGGBB text, so ToString gives, for example,
        /// "#FFFF0000" for red.
        /// </summary>
        public ColorDrawable(Color color) : base(color.ToString())
        {
            Color = color;
        }

        public Color Color { get; }
    }
}
