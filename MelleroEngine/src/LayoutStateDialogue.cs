using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    /// <summary>
    /// Message window with the speakers' face images. The text is split into parts at its name plate
    /// commands; decide moves on to the next part, and after the last one the message is done: the
    /// window closes, or stays open for the next message while KeepWindow is set.
    /// </summary>
    internal class LayoutStateDialogue : AbstractLayoutState
    {
        static int sMessageID;

        static readonly AbstractRenderObject.TagPositions[] sTagPositions = {
            AbstractRenderObject.TagPositions.TopLeft,
            AbstractRenderObject.TagPositions.Top,
            AbstractRenderObject.TagPositions.TopRight,
            AbstractRenderObject.TagPositions.Left,
            AbstractRenderObject.TagPositions.Center,
            AbstractRenderObject.TagPositions.Right,
            AbstractRenderObject.TagPositions.BottomLeft,
            AbstractRenderObject.TagPositions.Bottom,
            AbstractRenderObject.TagPositions.BottomRight,
        };

        // The nodes of the last dialogue layout that hold the left and right character images. While
        // such a node is shown the face is drawn in the layout's order, not by SpriteFaceManager.
        internal static AbstractRenderObject leftChrNode;
        internal static AbstractRenderObject rightChrNode;
        internal static bool UseDialogueCharacterZOrder => leftChrNode != null || rightChrNode != null;

        MessageReader.MessageEntry messageEntry;
        readonly Queue<MessageReader.MessageEntry.MessageParts> commands = new Queue<MessageReader.MessageEntry.MessageParts>();
        bool finished;

        internal LayoutStateDialogue(LayoutManager layoutManager) : base(layoutManager)
        {
            this.layoutManager = layoutManager;
        }

        protected virtual AbstractRenderObject.Events WindowEvent => AbstractRenderObject.Events.Dialogue;

        internal static Tuple<Vector2, Vector2> GetDialougueFacePositions()
        {
            return Tuple.Create(leftChrNode?.Position ?? Vector2.Zero, rightChrNode?.Position ?? Vector2.Zero);
        }

        internal static (bool left, bool right) CanUseDialogueCharacter()
        {
            return (leftChrNode != null, rightChrNode != null);
        }

        protected override void InitializeCallback()
        {
            SelectProperty.MessageID = ++sMessageID;
            finished = false;
            commands.Clear();

            var text = GameMain.replaceForFormat(SelectProperty.MessageString ?? "", SelectProperty.MessageSender, false);
            messageEntry = new MessageReader.MessageEntry();
            messageEntry.text = text;
            messageEntry.separateByCommands(1.0f, Color.White);
            // The window closes the message itself, so it never runs out on its own.
            messageEntry.time = short.MaxValue;
            messageEntry.SetLineOffset(LayoutDrawer.lineOffset);
            GameContent.Message = text;
            GameContent.MessageEntry = messageEntry;
            EnqueueCurrentPart();

            // Only the window at the requested alignment is drawn; objects without a position tag always are.
            LayoutDrawer.ClearSkipDrawIndices();
            if (SelectProperty.WindowAlign >= 0 && SelectProperty.WindowAlign < sTagPositions.Length)
                LayoutDrawer.SkipDrawingWithTagPosition(sTagPositions[SelectProperty.WindowAlign], WindowEvent);

            UpdateGameContent();
            ConfigureContentProperty();

            if (WindowEvent == AbstractRenderObject.Events.Dialogue)
            {
                var nodes = LayoutDrawer.ParseNodes();
                leftChrNode = nodes.LastOrDefault(x => LayoutDrawer.SearchSpecialTextContent(x, GameContentParser.ContentType.DialogueCharLeft) != null);
                rightChrNode = nodes.LastOrDefault(x => LayoutDrawer.SearchSpecialTextContent(x, GameContentParser.ContentType.DialogueCharRight) != null);
            }
        }

        void EnqueueCurrentPart()
        {
            var part = messageEntry.getCurrentPartOrLastPart();
            if (part != null)
                commands.Enqueue(part);
        }

        internal MessageReader.MessageEntry.MessageParts DequeueDialogueCommand()
        {
            return commands.Count > 0 ? commands.Dequeue() : null;
        }

        /// <summary>
        /// True while the message with this id is the one shown and not yet read to its end.
        /// </summary>
        internal bool IsQueuedMessage(int id)
        {
            return id == SelectProperty.MessageID && !finished;
        }

        /// <summary>
        /// Moves a balloon window by x and y from where the layout places it.
        /// </summary>
        internal void AdjustBalloonRect(int x, int y)
        {
            foreach (var renderObject in LayoutDrawer.renderObjects)
            {
                var position = renderObject.GetTagPosition();
                if (position == AbstractRenderObject.TagPositions.Balloon || position == AbstractRenderObject.TagPositions.FixedBalloon)
                {
                    renderObject.Position = renderObject.DefaultPosition + new Vector2(x, y);
                }
            }
        }

        public override bool Select()
        {
            if (!base.Select())
                return false;

            // Message skipping, or fast forward in test play, reads the whole message at once.
            if (!finished && LayoutDrawer.IsAnytingVisible() && !LayoutDrawer.IsAnytingInOutAnimating()
                && (GameMain.MessageSkip || (GameMain.IsTestPlayMode && Input.KeyTest(Input.StateType.DIRECT, Input.KeyStates.FAST_FORWARD, Input.GameState.MENU))))
            {
                Finish();
                return false;
            }
            return true;
        }

        public override bool Decide()
        {
            if (!base.Decide())
                return false;

            if (finished)
                return true;

            if (messageEntry.current < messageEntry.parts.Count - 1)
            {
                messageEntry.current++;
                EnqueueCurrentPart();
                UpdateGameContent();
                return true;
            }

            Finish();
            return false;
        }

        void Finish()
        {
            finished = true;
            if (!SelectProperty.KeepWindow)
            {
                BackToPrevious();
            }
        }
    }
}
