/*
 * Defines the shared state and hooks of effect drawers: playback-end and damage-time flags, the
 * map character and offset an effect attaches to, and abstract init, update, draw and flash calls.
 * createAndLoad picks the concrete drawer from the ROM item's runtime type, loads it, and then
 * binds the item and the character.
 */
using System;
using Mellero.Common;
using Microsoft.Xna.Framework;
using Mellero.Common.Resource;
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    public abstract class EffectDrawerBase
    {
        public RomItem effect;

        /// <summary>
        /// Both flags start true, so a drawer that has not been initialized or updated yet reads as
        /// finished.
        /// </summary>
        public bool isEndPlaying { get; protected set; } = true;
        public bool isOverDamageTime { get; protected set; } = true;

        public bool isEndPlayingOrOverDamageTime
        {
            get { return isEndPlaying || isOverDamageTime; }
        }

        public MapCharacter mapChr;

        public Vector3 offset;

        public bool Loop { get; set; }

        public virtual NSprite.OrigPos origPos
        {
            get { return NSprite.OrigPos.Character; }
        }

        public virtual void load(RomItem rom, Catalog catalog)
        {
            this.effect = rom;
        }

        public abstract void initialize();
        public abstract void finalize();
        public abstract void update(bool playSE = true, float elapsed = -1);

        public abstract void draw(SharpZalvabexMath.Matrix4 pp, SharpZalvabexMath.Matrix4 vv);
        public virtual void draw(int targetX, int targetY, bool withFlash = true) { }
		public abstract void drawFlash();
        public abstract Color getNowTargetColor();
        public abstract bool isSameRom(Guid guid);

        //
        //  Factory helper: pick EffectDrawer/EffectDrawer3D based
        //  on the runtime ROM type and auto-load in one step.
        //
        public static EffectDrawerBase createAndLoad(RomItem effect, Catalog catalog, MapCharacter mapChr = null)
        {
            // NSprite items get the 2D EffectDrawer, with its position type mapped from the
            // sprite's origin; every other RomItem type goes to EffectDrawer3D.
            EffectDrawerBase drawer;
            if (effect is NSprite)
            {
                drawer = new EffectDrawer();
                (drawer as EffectDrawer).posType = MapScene.GetEffectPosType(((NSprite)effect).origPos);
            }
            else
            {
                drawer = new EffectDrawer3D();
            }
            drawer.load(effect, catalog);
            // Set after load so the field holds the passed item even if a subclass's load override
            // does not call the base; mapChr is assigned last, so it is still null while load
            // runs.
            drawer.effect = effect;
            drawer.mapChr = mapChr;
            return drawer;
        }

        public virtual bool drawFor3D(MapCharacter src, MapCharacter dest, int totalCount, float yangle)
        {
            return false;
        }

        public virtual void setOffset(Vector3 offset)
        {
            this.offset = offset;
        }

    }
}
