// A stand-in for XNA (Microsoft.Xna.Framework), a Windows-only framework that no registry here
// serves: only the members that PWCore calls, with XNA's names and signatures.
namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// A colour of red, green, blue and alpha bytes.
    /// </summary>
    public struct Color
    {
        public Color(int r, int g, int b)
            : this()
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = 255;
        }

        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public byte A { get; set; }

        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color DarkGreen { get { return new Color(0, 100, 0); } }
        public static Color Crimson { get { return new Color(220, 20, 60); } }
        public static Color CornflowerBlue { get { return new Color(100, 149, 237); } }

        internal System.Drawing.Color ToDrawing()
        {
            return System.Drawing.Color.FromArgb(A, R, G, B);
        }
    }

    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    public struct Point
    {
        public int X;
        public int Y;

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}
