/*
 * Keeps 1024 numbered picture slots for a map scene. ShowPicture fills a slot, loading its texture
 * through the owner's catalog. Move and Hide change a filled slot, and Unload releases the slot's
 * texture and empties it. Draw paints a range of slots in ascending number, so later slots are
 * drawn over earlier ones. Every method that takes an id indexes the array directly, so id must
 * lie in 0 to MAX_SPRITE - 1.
 */
using System;
using Mellero.Common.Resource;
using Microsoft.Xna.Framework;
using static Mellero.Common.Rom.Script;

namespace Mellero.Engine
{
    /// <summary>
    /// Pictures shown on the screen by number (sprite slots), drawn in number order over the map.
    /// </summary>
    public class SpriteManager
    {
        public const int MAX_SPRITE = 1024;

        /// <summary>
        /// One slot: a picture placed by its centre, scaled in percent (negative flips), turned and
        /// tinted. The talk and blink settings drive a face picture's mouth and eyes.
        /// </summary>
        public class SpriteDef
        {
            public Guid guid;
            public Texture texture;
            public string motion;
            public string blendShape;
            public int x, y;
            public int scaleX = 100, scaleY = 100;
            public int angle;
            public Color color = Color.White;
            public bool visible;
            public bool talking;
            public float blinkInterval;
            public float blinkRate;
            public float lipSpeed;

            public void Talk()
            {
                talking = true;
            }

            public void SetBlinkInterval(float interval)
            {
                blinkInterval = interval;
            }

            public void SetBlinkRate(float rate)
            {
                blinkRate = rate;
            }

            public void SetLipSpeed(float speed)
            {
                lipSpeed = speed;
            }
        }

        internal MapScene owner;
        /// <summary>
        /// A null entry is an empty slot; ShowPicture creates entries and Unload sets them back to
        /// null.
        /// </summary>
        internal SpriteDef[] sprites = new SpriteDef[MAX_SPRITE];

        internal SpriteManager(MapScene owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Puts the picture guid (its motion named by index) in slot id, replacing what was there.
        /// </summary>
        public void ShowPicture(int id, Guid guid, int scaleX, int scaleY, Color color, Attr index, int x, int y, Texture.SpriteOrigin origin, float angle, string blendShape = null)
        {
            // An empty slot gives a null Guid? here, which never equals guid, so it loads; the
            // same guid keeps the loaded texture and only its settings change.
            if (sprites[id]?.guid != guid)
            {
                Unload(id);
                var texture = owner.owner.catalog.getItemFromGuid(guid) as Texture;
                // A guid whose item is not a Texture leaves texture null; the slot is still
                // filled, but Draw skips it.
                if (texture != null)
                {
                    Graphics.LoadImage(texture);
                }
                sprites[id] = new SpriteDef { guid = guid, texture = texture };
            }
            var sprite = sprites[id];
            sprite.motion = index?.GetString();
            sprite.blendShape = blendShape;
            // The float angle is truncated toward zero, so 45.9 becomes 45.
            sprite.angle = (int)angle;
            sprite.visible = true;
            Move(id, scaleX, scaleY, (int)angle, color, x, y);
        }

        public void Move(int id, int scaleX, int scaleY, int angle, Color color, int x, int y)
        {
            var sprite = sprites[id];
            // Moving an empty slot does nothing, so Move only has an effect after ShowPicture.
            if (sprite == null)
            {
                return;
            }
            sprite.scaleX = scaleX;
            sprite.scaleY = scaleY;
            sprite.angle = angle;
            sprite.color = color;
            sprite.x = x;
            sprite.y = y;
        }

        public void Hide(int id)
        {
            if (sprites[id] != null)
            {
                sprites[id].visible = false;
            }
        }

        public void Unload(int id)
        {
            // Releases the texture only when one was loaded; clearing the entry afterwards also
            // works for an already empty slot.
            if (sprites[id]?.texture != null)
            {
                Graphics.UnloadImage(sprites[id].texture);
            }
            sprites[id] = null;
        }

        /// <summary>
        /// Draws the shown slots from first up to (not including) last.
        /// </summary>
        public void Draw(int first, int last)
        {
            // Out-of-range bounds are clamped, so Draw(-5, 5000) covers slots 0 to 1023.
            for (int id = Math.Max(first, 0); id < Math.Min(last, MAX_SPRITE); id++)
            {
                var sprite = sprites[id];
                if (sprite == null || !sprite.visible || sprite.texture == null)
                {
                    continue;
                }
                var width = Graphics.GetImageWidth(sprite.texture);
                var height = Graphics.GetImageHeight(sprite.texture);
                // Size uses the scale's magnitude with integer division: a 64 px wide image at
                // -150 gives 64 * 150 / 100 = 96, and the left edge is x - 48, so x, y is the
                // centre.
                var w = width * Math.Abs(sprite.scaleX) / 100;
                var h = height * Math.Abs(sprite.scaleY) / 100;
                Graphics.DrawImage(sprite.texture, new Rectangle(sprite.x - w / 2, sprite.y - h / 2, w, h), new Rectangle(0, 0, width, height), false, sprite.angle, sprite.color);
            }
        }
    }
}
