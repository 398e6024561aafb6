// Renderer stand-in: SpriteBatch's drawing calls. Draws nothing.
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
    }
}
