/*
 * Checks the record of drawn text that the other tests read screens from, and how a message entry
 * splits into parts, each with its own name plate.
 */
using Mellero.Engine;
using Microsoft.Xna.Framework;
using Xunit;

namespace Mellero.Tests
{
    public class GraphicsTests
    {
        [Fact]
        public void DrawnStringsMakeTheFramesTextScreen()
        {
            // Made first, as the drawer below reads its font from Graphics.sInstance.
            new Graphics(640, 480);
            var drawer = new TextDrawer(0);
            drawer.DrawStringSoloColor(Graphics.sInstance.mLayoutFont, "Start", Vector2.Zero, new Vector2(200, 40),
                TextDrawer.HorizontalAlignment.Center, TextDrawer.VerticalAlignment.Center, Color.White, false, 1);
            // Fully transparent text is left out of the record.
            Graphics.DrawString(0, "hidden", Vector2.Zero, new Color(255, 255, 255, 0), 1);
            Graphics.DrawString(0, "Exit", new Vector2(0, 40), Color.White, 1);

            Assert.Equal(new[] { "Start", "Exit" }, Graphics.TakeDrawnText());
            // Taking the text empties the record, so a second take finds nothing.
            Assert.Empty(Graphics.TakeDrawnText());
        }

        [Fact]
        public void MessageSplitsIntoPartsAtNamePlates()
        {
            // The expected parts show the newline escape kept inside the first part and a new part
            // begun at the second name plate.
            var entry = new MessageReader.MessageEntry() { text = "\\NPL[Ann]Hello\\nthere\\-\\NPR[Bob]Hi" };
            entry.separateByCommands(1, Color.White);

            Assert.Equal(new[] { "Hello\nthere", "Hi" }, entry.parts.ConvertAll(p => p.text));
            Assert.Equal(new[] { "Ann", "Bob" }, entry.parts.ConvertAll(p => p.namePlateString));
        }
    }
}
