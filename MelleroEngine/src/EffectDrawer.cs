using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using Microsoft.Xna.Framework;

namespace Mellero.Engine
{
    /// <summary>
    /// Plays a 2D sprite (NSprite): a timeline of key frames counted in 60ths of a second. NodeList
    /// holds one node per node index; each update copies into it the node of the last key frame
    /// reached, and a node the key frame lacks loses its cell (shows nothing).
    /// </summary>
    public class EffectDrawer : EffectDrawerBase
    {
        public NSprite sprite;
        public List<NSprite.NodeDef> NodeList = new List<NSprite.NodeDef>();
        // The sprite's pictures, indexed by a cell's graphicIndex.
        public List<Texture> Textures = new List<Texture>();
        public float nowFrame;
        public MapScene.EffectPosType posType;
        public bool isInLayout;
        public bool isRectangleClip;

        public EffectDrawer()
        {
        }

        public EffectDrawer(NSprite sprite, Catalog catalog)
        {
            load(sprite, catalog);
        }

        public override void load(RomItem rom, Catalog catalog)
        {
            finalize();
            base.load(rom, catalog);
            sprite = rom as NSprite;
            NodeList = new List<NSprite.NodeDef>();
            if (sprite == null)
            {
                return;
            }
            var tex = catalog?.getItemFromGuid<Texture>(sprite.srcGuid);
            if (tex != null)
            {
                Graphics.LoadImage(tex);
            }
            Textures.Add(tex);
            foreach (var index in sprite.timeline.SelectMany(x => x.nodes).Select(x => x.index).Distinct().OrderBy(x => x))
            {
                NodeList.Add(new NSprite.NodeDef { index = index });
            }
            initialize();
            ApplyFrame();
        }

        public override void initialize()
        {
            nowFrame = 0;
            isEndPlaying = sprite == null || sprite.timeline.Count == 0;
            isOverDamageTime = isEndPlaying;
        }

        public override void finalize()
        {
            foreach (var tex in Textures)
            {
                if (tex != null)
                {
                    Graphics.UnloadImage(tex);
                }
            }
            Textures.Clear();
        }

        /// <summary>
        /// Advances by elapsed frames (60ths of a second); a negative value takes this frame's
        /// step. Past the last key frame the drawer has ended, or starts over when it loops.
        /// </summary>
        public override void update(bool playSE = true, float elapsed = -1)
        {
            if (sprite == null || sprite.timeline.Count == 0)
            {
                return;
            }
            nowFrame += elapsed < 0 ? GameMain.getRelativeParam60FPS() : elapsed;
            var lastFrame = sprite.timeline[sprite.timeline.Count - 1].timing;
            if (nowFrame > lastFrame)
            {
                if (Loop)
                {
                    nowFrame = lastFrame > 0 ? nowFrame % (lastFrame + 1) : 0;
                }
                else
                {
                    nowFrame = lastFrame;
                    isEndPlaying = true;
                    isOverDamageTime = true;
                }
            }
            ApplyFrame();
        }

        private void ApplyFrame()
        {
            if (sprite == null || sprite.timeline.Count == 0)
            {
                return;
            }
            var keyFrame = sprite.timeline.LastOrDefault(x => x.timing <= nowFrame) ?? sprite.timeline[0];
            foreach (var node in NodeList)
            {
                var src = keyFrame.nodes.FirstOrDefault(x => x.index == node.index);
                node.cell = src?.cell;
                node.pos = src?.pos;
                node.scale = src?.scale;
                node.rotate = src?.rotate;
                node.color = src?.color ?? new NSprite.ColorDef();
            }
        }

        /// <summary>
        /// Draws the nodes around pos, tinted by color, then runs afterDraw.
        /// </summary>
        public void draw(Vector2 pos, Action afterDraw, int layer, Color color)
        {
            foreach (var node in NodeList)
            {
                var rect = GetNodeRectangle(node, (int)pos.X, (int)pos.Y);
                if (rect == null)
                {
                    continue;
                }
                var tex = Textures[node.cell.graphicIndex];
                var cellWidth = Graphics.GetDivWidth(tex);
                var cellHeight = Graphics.GetDivHeight(tex);
                var nodeColor = node.color.GetColor();
                var tint = new Color(nodeColor.R * color.R / 255, nodeColor.G * color.G / 255, nodeColor.B * color.B / 255, nodeColor.A * color.A / 255);
                Graphics.DrawImage(tex, rect.Value, new Rectangle(node.cell.srcX * cellWidth, node.cell.srcY * cellHeight, cellWidth, cellHeight), isRectangleClip, node.rotate?.angle ?? 0, tint, layer);
            }
            afterDraw?.Invoke();
        }

        public override void draw(int targetX, int targetY, bool withFlash = true)
        {
            draw(new Vector2(targetX, targetY), null, 0, Color.White);
        }

        // On the map the sprite is drawn on screen at its character.
        public override void draw(SharpZalvabexMath.Matrix4 pp, SharpZalvabexMath.Matrix4 vv)
        {
            if (mapChr != null && GameMain.instance?.mapScene != null)
            {
                GameMain.instance.mapScene.GetCharacterScreenPos(mapChr, out var x, out var y, posType);
                draw(x + (int)offset.X, y + (int)offset.Y);
            }
        }

        // Sprites carry no flash.
        public override void drawFlash()
        {
        }

        public override Color getNowTargetColor()
        {
            return Color.White;
        }

        public override bool isSameRom(Guid guid)
        {
            return effect != null && effect.guId == guid;
        }

        /// <summary>
        /// The size of the area the nodes cover and where it starts, for the sprite drawn at x, y.
        /// Nothing shown gives a zero size at x, y.
        /// </summary>
        public Tuple<Vector2, Vector2> GetImageSizeAndPosition(int x, int y)
        {
            var rects = NodeList.Select(node => GetNodeRectangle(node, x, y)).Where(r => r != null).Select(r => r.Value).ToList();
            if (rects.Count == 0)
            {
                return Tuple.Create(Vector2.Zero, new Vector2(x, y));
            }
            var left = rects.Min(r => r.Left);
            var top = rects.Min(r => r.Top);
            return Tuple.Create(new Vector2(rects.Max(r => r.Right) - left, rects.Max(r => r.Bottom) - top), new Vector2(left, top));
        }

        /// <summary>
        /// Runs drawContents with what would apply this sprite as a mask; sprites name no mask
        /// layer, so the contents are drawn unmasked.
        /// </summary>
        public void applyMaskForUi(Vector2 pos, Action<Action<Vector2>> drawContents)
        {
            drawContents(null);
        }

        // A node's cell centred on its position, or null when the node shows nothing.
        private Rectangle? GetNodeRectangle(NSprite.NodeDef node, int x, int y)
        {
            if (node.cell == null || node.cell.graphicIndex < 0 || node.cell.graphicIndex >= Textures.Count || Textures[node.cell.graphicIndex] == null)
            {
                return null;
            }
            var tex = Textures[node.cell.graphicIndex];
            var scale = node.scale ?? new NSprite.ScaleDef();
            var width = (int)(Graphics.GetDivWidth(tex) * Math.Abs(scale.x) / 100);
            var height = (int)(Graphics.GetDivHeight(tex) * Math.Abs(scale.y) / 100);
            var pos = node.pos ?? new NSprite.PosDef();
            return new Rectangle(x + pos.x - width / 2, y + pos.y - height / 2, width, height);
        }
    }

    /// <summary>
    /// An effect that is not a 2D sprite: a particle or a model, shown in the display sDisplayID at
    /// its character (moved by the offset). One that shows nothing ends at once.
    /// </summary>
    public class EffectDrawer3D : EffectDrawerBase
    {
        public static uint sDisplayID = GameMain.sDefaultDisplayID;

        object instance;

        public override void load(RomItem rom, Catalog catalog)
        {
            finalize();
            base.load(rom, catalog);
            instance = EventEngine.loadGraphicImpl(rom as GfxResourceBase, GameMain.instance?.mapScene?.map);
            (instance as SharpBrimeTix.ParticleInstance)?.setDisplayID(sDisplayID);
            (instance as SharpBrimeTix.ModelInstance)?.setDisplayID(sDisplayID);
        }

        public override void initialize()
        {
            isEndPlaying = isOverDamageTime = instance == null;
            (instance as SharpBrimeTix.ParticleInstance)?.start(worldMatrix(), 0);
        }

        public override void finalize()
        {
            (instance as SharpBrimeTix.ParticleInstance)?.Release();
            (instance as SharpBrimeTix.ModelInstance)?.Dispose();
            instance = null;
        }

        public override void update(bool playSE = true, float elapsed = -1)
        {
            (instance as SharpBrimeTix.ParticleInstance)?.setPosture(worldMatrix());
            (instance as SharpBrimeTix.ModelInstance)?.getPhysicsObject().setLocalMatrix(worldMatrix());
        }

        public override void draw(SharpZalvabexMath.Matrix4 pp, SharpZalvabexMath.Matrix4 vv)
        {
            update(false, 0);
        }

        SharpZalvabexMath.Matrix4 worldMatrix()
        {
            var pos = mapChr?.getZalvabexPosition() ?? new SharpZalvabexMath.Vector3(0, 0, 0);
            return SharpZalvabexMath.Matrix4.translate(pos.x + offset.X, pos.y + offset.Y, pos.z + offset.Z);
        }

        public override void drawFlash()
        {
        }

        public override Color getNowTargetColor()
        {
            return Color.White;
        }

        public override bool isSameRom(Guid guid)
        {
            return effect != null && effect.guId == guid;
        }
    }
}
