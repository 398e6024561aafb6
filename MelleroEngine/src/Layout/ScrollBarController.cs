/*
 * Drives a vertical scroll bar for the text panel whose menu text is "\\backlog"; SearchTarget
 * locates that panel on the first Update that can find it. Each frame the bar is sized and placed
 * from the text height. Held up/down keys, repeated left/right page keys, touches on the bar track
 * and drags on the text's parent are then turned into a new vertical offset. That offset is
 * clamped so the text stays within its panel, and the text is moved to it.
 */
using Microsoft.Xna.Framework;
using SharpBrimeTix;

namespace Mellero.Engine.Layout
{
    public class ScrollBarController : AbstractController
    {
        /// <summary>
        /// Held-key speed per frame: it starts at 4, grows by 0.1 each held frame and is capped at
        /// 16.
        /// </summary>
        const float MOVEPOWER_INIT = 4f;
        const float MOVEPOWER_ADD = 0.1f;
        const float MOVEPOWER_MAX = 16f;
        const float PAGESIZE_SCROLL_COEFF = 0.33f;
        /// <summary>
        /// The text panel's position captured when it is found; current is measured as an offset
        /// from it.
        /// </summary>
        public Vector2 defaultPosition;
        public TextPanel scrollTarget;
        float movePower = 0;
        float inertia = 0;
        /// <summary>
        /// Last drag Y, where -1 means there was no drag on the previous frame, so the first drag
        /// frame only records the origin.
        /// </summary>
        float mouseScrollOrigin = -1f;

        public ScrollBarController(AbstractRenderObject renderObject) : base(renderObject)
        {
        }

        public override void Update()
        {
            SearchTarget();
            if (scrollTarget==null)
            {
                return;
            }
            Vector2 current = scrollTarget.GetRenderPosition() - defaultPosition;
            Vector2 size = scrollTarget.MeasureString();
            // Negative when the text is taller than the panel; the offset is kept within [length,
            // 0].
            float length = (float)scrollTarget.Size.Y - size.Y;
            // Bar height is the visible fraction of the text times the track height, capped at the
            // full track. For example, a 200 panel with 800 of text on a 400 track gives a bar of
            // 100.
            float height = System.Math.Min(renderObject.Parent.Size.Y, scrollTarget.Size.Y / size.Y * renderObject.Parent.Size.Y);
            Vector2 barSize = renderObject.Size;
            barSize.Y = height;
            renderObject.SetSize(barSize);
            // An offset of -300 with length -600 puts a 100-high bar on a 400 track halfway along
            // its free 300, at 150.
            float barPos = (current.Y / length) * (renderObject.Parent.Size.Y - renderObject.Size.Y);
            Vector2 barPosV = renderObject.Position;
            barPosV.Y = barPos;
            renderObject.Position = barPosV;
            bool shouldApply = false;

            //check key input
            if (Input.KeyTest(Input.StateType.DIRECT, Input.KeyStates.UP, Input.GameState.MENU))
            {
                // On the first held frame 0.1 is raised to the minimum of 4, and speed then grows
                // by 0.1 per frame until it reaches 16.
                movePower += MOVEPOWER_ADD;
                if (movePower < MOVEPOWER_INIT)
                {
                    movePower = MOVEPOWER_INIT;
                }
                if (movePower >= MOVEPOWER_MAX)
                {
                    movePower = MOVEPOWER_MAX;
                }
                inertia = 0; // reset interia to focus to the key input
                // A positive change moves the text down toward offset 0, where its top is shown.
                current.Y += movePower;
                shouldApply = true;
            }
            else if (Input.KeyTest(Input.StateType.DIRECT, Input.KeyStates.DOWN, Input.GameState.MENU))
            {
                movePower += MOVEPOWER_ADD;
                if (movePower < MOVEPOWER_INIT)
                {
                    movePower = MOVEPOWER_INIT;
                }
                if (movePower >= MOVEPOWER_MAX)
                {
                    movePower = MOVEPOWER_MAX;
                }
                inertia = 0; // reset interia to focus to the key input
                current.Y -= movePower;
                shouldApply = true;
            }
            else
            {
                movePower = 0;
            }

            if (Input.KeyTest(Input.StateType.REPEAT, Input.KeyStates.LEFT, Input.GameState.MENU))
            {
                // page up
                inertia = renderObject.Parent.Size.Y * PAGESIZE_SCROLL_COEFF;
            }
            else if (Input.KeyTest(Input.StateType.REPEAT, Input.KeyStates.RIGHT, Input.GameState.MENU))
            {
                // page down
                inertia = -renderObject.Parent.Size.Y * PAGESIZE_SCROLL_COEFF;
            }

            //check mouse input
            SharpZalvabexMath.Vector2 pos = Touch.GetTouchPosition(0);
            if ((Touch.IsDown() || Touch.IsHold())
                && renderObject.Parent.IsTouching(pos))
            {
                // A touch on the track jumps directly: the touch's fraction down the track,
                // multiplied by length, gives the offset.
                current.Y = ((pos.y - renderObject.Parent.GetRenderPosition().Y) / renderObject.Parent.Size.Y) * length;
                shouldApply = true;
            }
            else if(Touch.IsHold() && scrollTarget.Parent.IsTouching(pos))
            {
                // mouse scroll
                if (mouseScrollOrigin >= 0f)
                {
                    // The drag distance since the last frame becomes inertia, so the movement
                    // keeps decaying after the drag ends.
                    inertia = pos.y - mouseScrollOrigin;
                    shouldApply = true;
                }
                mouseScrollOrigin = pos.y;
            }
            else
            {
                mouseScrollOrigin = -1f;
            }
            
            //check inertia
            if (inertia != 0)
            {
                current.Y += inertia;
                inertia *= 0.5f;
                shouldApply = true;
                if (System.Math.Abs(inertia) < 2f)
                {
                    inertia = 0;
                }
            }

            if (shouldApply)
            {
                // Hitting either limit also stops inertia, so it does not keep pressing against
                // the limit on later frames.
                if (current.Y > 0)
                {
                    current.Y = 0;
                    inertia = 0;
                }
                if (current.Y < length)
                {
                    current.Y = length;
                    inertia = 0;
                }
                scrollTarget.SetRenderPosition(defaultPosition + current);
            }
        }

        void SearchTarget()
        {
            // Runs only until a target is found, and only once the bar has a parent. It climbs to
            // the root and scans every node; if several match, the last one is kept.
            if (scrollTarget == null && renderObject.Parent!=null)
            {
                AbstractRenderObject owner = renderObject.Parent;
                while(owner.Parent != null)
                {
                    owner = owner.Parent;
                }
                var nodes = owner.ParseNodes();
                foreach (AbstractRenderObject node in nodes)
                {
                    if(node.MenuItem.text== "\\backlog")
                    {
                        scrollTarget = node as TextPanel;
                    }
                }

                if (scrollTarget != null)
                {
                    Vector2 current = Vector2.Zero;
                    Vector2 size = scrollTarget.Size;
                    Vector2 textSize = scrollTarget.MeasureString();
                    // The initial offset equals length, which aligns the end of the text with the
                    // bottom of the panel.
                    current.Y = size.Y - textSize.Y;
                    defaultPosition = scrollTarget.GetRenderPosition();
                    scrollTarget.SetRenderPosition(defaultPosition + current);
                }
            }
        }

    }
}
