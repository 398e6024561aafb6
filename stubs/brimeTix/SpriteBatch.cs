// Renderer stand-in: SpriteBatch's drawing calls. Draws nothing; keeps the clip stack and the mask.
namespace SharpBrimeTix
{
    public partial class SpriteBatch
    {
        public void drawSprite(Texture texture, float x, float y, float width, float height, int srcX, int srcY, int srcWidth, int srcHeight, Color color, float angle, int layer, Shader shader, bool clip)
        {
        }

        public void drawRect(float x, float y, float width, float height, Color color, int layer, bool clip)
        {
        }

        public void drawText(Font font, string text, float x, float y, float scale, Color color, float angle, bool bold, bool italic, bool outline, bool clip)
        {
        }

        // Clip rectangles pushed and not yet popped, the innermost last; and the mask in use.
        public readonly System.Collections.Generic.List<System.Tuple<SharpZalvabexMath.Matrix4, int, int, int, int>> clips = new System.Collections.Generic.List<System.Tuple<SharpZalvabexMath.Matrix4, int, int, int, int>>();
        public Texture maskTexture;
        public SharpZalvabexMath.Matrix4 maskMatrix;

        public void pushClip(SharpZalvabexMath.Matrix4 matrix, int x, int y, int width, int height, bool isRecursive)
        {
            clips.Add(System.Tuple.Create(matrix, x, y, width, height));
        }

        public void popClip()
        {
            clips.RemoveAt(clips.Count - 1);
        }

        public void setMask(SharpZalvabexMath.Matrix4 matrix, Texture texture, int x, int y, int width, int height, float srcX, float srcY, float srcWidth, float srcHeight, float r, float g, float b, float a)
        {
            maskMatrix = matrix;
            maskTexture = texture;
        }

        public void resetMask()
        {
            maskTexture = null;
        }

        // Places a sprite: moved to x, y (plus offset), turned by angle and scaled about the origin.
        public static SharpZalvabexMath.Matrix4 makeMatrix(float x, float y, float originX, float originY, float angle, float scaleX, float scaleY, float offsetX, float offsetY)
        {
            return SharpZalvabexMath.Matrix4.translate(x + offsetX, y + offsetY, 0) * SharpZalvabexMath.Matrix4.rotateZ(angle)
                * SharpZalvabexMath.Matrix4.scale(scaleX, scaleY, 1) * SharpZalvabexMath.Matrix4.translate(-originX, -originY, 0);
        }
    }
}
