/*
 * Rectangle given by x, y, width and height; the constructor takes width before height, unlike the
 * field order.
 */
namespace SharpZalvabexMath
{
    public struct Rectangle
    {
        public float x;
        public float y;
        public float height;
        public float width;

        public Rectangle(float _x, float _y, float _w, float _h)
        {
            x = _x;
            y = _y;
            height = _h;
            width = _w;
        }
    }
}
