// XNA stand-in: Microsoft.Xna.Framework.Rectangle with the members the repo calls.
namespace Microsoft.Xna.Framework
{
    public struct Rectangle
    {
        public int X, Y, Width, Height;

        public static Rectangle Empty => new Rectangle();

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int Left => X;
        public int Top => Y;
        public int Right => X + Width;
        public int Bottom => Y + Height;
        public bool IsEmpty => X == 0 && Y == 0 && Width == 0 && Height == 0;

        public bool Contains(int x, int y) => x >= X && x < X + Width && y >= Y && y < Y + Height;

        // The overlap of a and b; Empty when they do not overlap.
        public static Rectangle Intersect(Rectangle a, Rectangle b)
        {
            int left = System.Math.Max(a.Left, b.Left), top = System.Math.Max(a.Top, b.Top);
            int right = System.Math.Min(a.Right, b.Right), bottom = System.Math.Min(a.Bottom, b.Bottom);
            return right > left && bottom > top ? new Rectangle(left, top, right - left, bottom - top) : Empty;
        }

        public static bool operator ==(Rectangle a, Rectangle b) => a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(Rectangle a, Rectangle b) => !(a == b);
    }
}
