/*
 * Checks key repeat in the menu state: with the key pushed every frame, a repeat fires on the
 * first frame, then waits before firing again.
 */
using System.Collections.Generic;
using Mellero.Engine;
using SharpZalvabexIO;
using Xunit;
using static Mellero.Engine.Input;

namespace Mellero.Tests
{
    public class InputTests
    {
        [Fact]
        public void KeyPressedEveryFrameRepeatsAfterDelay()
        {
            Input.Update();
            for (int i = 0; i < 30; i++)
                Controller.pushKey((int)BindPropertyGenerator.KeyCode.DownArrow);
            var repeats = new List<int>();
            for (int frame = 1; frame <= 30; frame++)
            {
                Input.Update();
                if (KeyTest(StateType.REPEAT, KeyStates.DOWN, GameState.MENU))
                    repeats.Add(frame);
            }
            // Frame 1 fires at once, frame 24 ends the delay, and frame 30 comes six frames later.
            Assert.Equal(new[] { 1, 24, 30 }, repeats);
        }
    }
}
