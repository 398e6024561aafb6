/*
 * Drives the two dialogue character portraits, left for A and right for B, keeping one FaceInfo
 * per side and mirroring each into a fixed SpriteManager slot and into the map scene's face view.
 * ShowFace sets a side's resource, flip and active state, and reserves an In, Out or
 * active/inactive transition motion from the current dialogue sprite set. HideAll and HideImpl
 * only mark a side as leaving. Update, run repeatedly, loads reserved motions, finishes a hide
 * once the Out motion has ended, and copies the animation's sheet layer transform onto both
 * renderers. ApplyToFaceView and DrawFace then hand that state to the face view and draw it.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.Script;

namespace Mellero.Engine
{
    public class SpriteFaceManager
    {
        public readonly int DIALOGUE_SPRITE_MOVE_X = 20;
        public readonly int DIALOGUE_SPRITE_MOVE_Y = 20;
        /// <summary>
        /// Number of face sides; sizes infos, which is indexed by LEFT and RIGHT.
        /// </summary>
        public const int MAX_SPRITE = 2;
        /// <summary>
        /// Fixed SpriteManager slot ids for the two portraits, so the sprites array must reach
        /// index 1023.
        /// </summary>
        public const int DIALOGUE_SPRITE_A = 1022;
        public const int DIALOGUE_SPRITE_B = 1023;
        public readonly int DIALOGUE_SPRITE_A_POS_X;
        public readonly int DIALOGUE_SPRITE_A_POS_Y;
        public readonly int DIALOGUE_SPRITE_B_POS_X;
        public readonly int DIALOGUE_SPRITE_B_POS_Y;
        private readonly int LEFT = 0;
        private readonly int RIGHT = 1;
        /// <summary>
        /// Per-side state; an entry stays null until ShowFace first touches that side.
        /// </summary>
        private FaceInfo[] infos = new FaceInfo[MAX_SPRITE];

        private SpriteManager spManager;
        /// <summary>
        /// Indexed by slot id; this class reads it only at the two dialogue slots.
        /// </summary>
        private SpriteManager.SpriteDef[] sprites;
        internal SpriteFaceManager(SpriteManager sp, SpriteManager.SpriteDef[] sprites)
        {
            var gameSettings = Catalog.sInstance.getGameSettings();
            this.spManager = sp;
            this.sprites = sprites;
            // Side A sits 180 units from the left and 272 above the bottom, and B mirrors it from
            // the right: on a 1280x720 screen A is at (180, 448) and B at (1100, 448).
            DIALOGUE_SPRITE_A_POS_X = 180;
            DIALOGUE_SPRITE_A_POS_Y = gameSettings.screenHeight - 272;
            DIALOGUE_SPRITE_B_POS_X = gameSettings.screenWidth - DIALOGUE_SPRITE_A_POS_X;
            DIALOGUE_SPRITE_B_POS_Y = DIALOGUE_SPRITE_A_POS_Y;
        }

        Guid GetSpriteSetGuid()
        {
            var gameSettings = Catalog.sInstance.getGameSettings();
            // A system-level dialogue animation set, when present, overrides the game settings
            // default; ShowFace reloads the cached set whenever this value changes.
            return spManager.owner.owner.data.system.transitionDialogueAnimation ?? gameSettings.DialogueAnimation;
        }

        public void HideAll()
        {
            // Assigning Active to itself copies the current state into RecentActive, so HideImpl
            // picks the Out motion suffix from the state the side is in now rather than the one
            // before it.
            infos[LEFT].Active = infos[LEFT].Active;
            infos[RIGHT].Active = infos[RIGHT].Active;
            HideImpl(infos[LEFT], "Left");
            HideImpl(infos[RIGHT], "Right");
        }

        void HideImpl(FaceInfo info, string namePrefix)
        {
            // Acts only on a shown side that is not already leaving, so repeated hides reserve the
            // Out motion once. Visibility is not cleared here: SetVisible(false) only sets toHide,
            // and UpdateImpl hides the sprite after the Out motion ends.
            if (info != null && info.visible && !info.toHide)
            {
                var nameSuffix = info.RecentActive ? "Active" : "Inactive";
                // Motion names are built from side and state, e.g. "LeftCharacterOut_Active"; if
                // the set or the name is missing, the reservation becomes null and no animation
                // plays.
                info.SetNextAnimation(animations?.motions.FirstOrDefault(x => x.name == namePrefix + "CharacterOut_" + nameSuffix));
                info.SetVisible(false);
            }
        }

        public void Talk(bool isA)
        {
            int texId = isA ? DIALOGUE_SPRITE_A : DIALOGUE_SPRITE_B;
            if (sprites[texId] == null)
                return;
            sprites[texId].Talk();
        }
        public void SetBlinkInterval(bool isA, float param)
        {
            int texId = isA ? DIALOGUE_SPRITE_A : DIALOGUE_SPRITE_B;
            sprites[texId]?.SetBlinkInterval(param);
        }
        public void SetBlinkRate(bool isA, float param)
        {
            int texId = isA ? DIALOGUE_SPRITE_A : DIALOGUE_SPRITE_B;
            sprites[texId]?.SetBlinkRate(param);
        }
        public void SetLipSpeed(bool isA, float param)
        {
            int texId = isA ? DIALOGUE_SPRITE_A : DIALOGUE_SPRITE_B;
            sprites[texId]?.SetLipSpeed(param);
        }

        /// <summary>
        /// Per-side portrait state. visible and toHide give three states: hidden, shown, and
        /// leaving (visible with toHide set) until the Out motion finishes.
        /// </summary>
        internal class FaceInfo
        {
            public Guid guid;
            public string motion;
            public bool flip;
            public GfxResourceBase stamp;
            public EffectDrawer animation = new EffectDrawer();
            public int scaleX;
            public int scaleY;
            internal bool visible;
            internal bool toHide;
            private bool active, recentActive;
            /// <summary>
            /// Each assignment shifts the previous value into recentActive, so RecentActive lags
            /// one assignment behind; ShowFace compares the two to detect an active/inactive
            /// change.
            /// </summary>
            public bool Active { get { return active; } set { recentActive = active; active = value; } }
            public bool RecentActive { get { return recentActive; } }

            private ResourceItem nextAnimation;
            internal void SetNextAnimation(NSpriteSet.Motion motion)
            {
                // Stores only the motion's sprite resource; passing null, or a motion without a
                // sprite, cancels any reservation.
                nextAnimation = motion?.sprite?.getResource();
            }
            internal void SetVisible(bool v)
            {
                if (v)
                {
                    visible = true;
                    toHide = false;
                }
                else
                {
                    // Hiding is deferred: visible stays true until UpdateImpl sees the Out
                    // animation end.
                    toHide = true;
                }
            }
            internal void ApplyNextAnimation()
            {
                // The reservation is consumed once, so the animation restarts only when a new
                // motion is reserved.
                if (nextAnimation != null)
                {
                    animation.load(nextAnimation, Catalog.sInstance);
                    animation.initialize();
                    animation.update(true, 0);
                    nextAnimation = null;
                }
            }
            internal bool IsAnimationReserved()
            {
                return nextAnimation != null;
            }
        }

        public void ShowFace(
            bool isA, bool active, Guid guid,
            string motion, bool flip)
        {
            // Wraps the plain motion name as an Attr, with billboard off and no blend shape.
            ShowFace(isA, active, guid,
                new StringAttr(motion), flip, false);
        }

        /// <summary>
        /// Cached dialogue sprite set that supplies the In, Out and transition motions.
        /// </summary>
        NSpriteSet animations;
        public void ShowFace(
            bool isA, bool active, Guid guid,
            Attr index, bool flip, bool billboard, string blendShape = null)
        {
            // Change sprite
            if ((animations?.guId ?? Guid.Empty) != GetSpriteSetGuid())
                animations = Catalog.sInstance.getItemFromGuid(GetSpriteSetGuid()) as NSpriteSet;

            // When the owner disallows the dialogue character on this side, the empty guid sends
            // the call down the hide path below.
            if (!spManager.owner.CanUseDialogueCharacter(isA))
                guid = Guid.Empty;


            int infoIdx = isA ? LEFT : RIGHT;
            if (infos[infoIdx] == null)
                infos[infoIdx] = new FaceInfo();
            FaceInfo info = infos[infoIdx];

            info.guid = guid;
            info.motion = index.GetString();
            // Flip is stored as a negative horizontal scale, -100 versus 100; with an empty guid
            // the previous flip and scale are kept.
            if (guid != Guid.Empty)
            {
                info.flip = flip;
                info.scaleX = flip ? -100 : 100;
                info.scaleY = 100;
            }

            info.stamp = spManager.owner.owner.catalog.getItemFromGuid<GfxResourceBase>(guid);
            // Shifts the old active state into RecentActive for the transition check further down.
            info.Active = active;

            int spriteId = isA ? DIALOGUE_SPRITE_A : DIALOGUE_SPRITE_B;
            var namePrefix = isA ? "Left" : "Right";
            var nameSuffix = active ? "Active" : "Inactive";
            // Transition names read e.g. "LeftCharacter_InactiveToActive" when becoming active and
            // "RightCharacter_ActiveToInactive" when becoming inactive.
            var nameSuffix2 = active ? "InactiveTo" : "ActiveTo";

            // Live2Dの場合はキャラがダイアログから参照できないようにする
            var resitem = info.stamp?.gfxResourceId.getResource();
            if (resitem is Mellero.Common.Resource.SliceAnimationSet ||
                resitem is Mellero.Common.Resource.NSpriteSet ||
                resitem is Mellero.Common.Resource.Live2D)
            {
                // For these animated types the local guid switches to the resource itself and
                // info.guid is cleared, so the sprite slot renders it and ApplyToFaceView passes
                // an empty guid; with billboard the guid stays for the face view.
                if(!billboard)
                {
                    guid = resitem.guId;
                    info.guid = Guid.Empty;
                }
            }                
            Vector2 pos = spManager.owner.GetDialougueFacePositions(isA);

            if (guid != Guid.Empty)
            {
                // Show picture
                if (info.guid == Guid.Empty)
                {
                    int x = (int)pos.X, y = (int)pos.Y;
                    SliceAnimationSet sa = spManager.owner.owner.catalog.getItemFromGuid(guid, false) as SliceAnimationSet;
                    if (sa != null)
                    {
                        // A SliceAnimationSet's own Scale replaces the ±100 default and is negated
                        // when flipped, e.g. Scale 80 with flip gives -80 by 80.
                        info.scaleX = (int)(flip ? -sa.Scale : sa.Scale);
                        info.scaleY = (int)(sa.Scale);
                    }
                    spManager.ShowPicture(spriteId, guid,
                        info.scaleX, info.scaleY,
                        Color.White, index,
                        x, y, Mellero.Common.Resource.Texture.SpriteOrigin.CENTER, 0f, blendShape);
                }
                else
                {
                    spManager.Unload(spriteId);
                }

                // True when the side is already shown, or is leaving but its Out motion is still
                // only reserved and not yet loaded; the side then stays on screen and the pending
                // Out motion is dropped.
                if ((info.visible && !info.toHide) ||
                    (info.visible && info.toHide && info.IsAnimationReserved()))
                {
                    if (info.IsAnimationReserved())
                        info.SetNextAnimation(null);

                    // A changed active state plays the transition motion, and an unchanged one on
                    // a leaving side replays the In motion; otherwise nothing new is reserved.
                    if (info.Active != info.RecentActive)
                    {
                        info.SetNextAnimation(
                            animations?.motions.FirstOrDefault(x =>
                                x.name == namePrefix + "Character_" + nameSuffix2 + nameSuffix));
                    }
                    else if (info.toHide)
                    {
                        info.SetNextAnimation(
                            animations?.motions.FirstOrDefault(x =>
                                x.name == namePrefix + "CharacterIn_" + nameSuffix));
                    }
                    info.SetVisible(true);
                }
                else
                {
                    // Hidden sides, and leaving sides whose Out motion has already been loaded,
                    // come back with the full In motion.
                    info.SetNextAnimation(
                        animations?.motions.FirstOrDefault(x => x.name == namePrefix + "CharacterIn_" + nameSuffix));
                    info.SetVisible(true);
                }
            }
            else
            {
                HideImpl(info, namePrefix);
            }
            // Runs at once, so the reserved motion is loaded and the position is applied within
            // this call rather than on the next Update.
            UpdateImpl(info, isA);
        }

        bool useLighting;

        public void ApplyToFaceView(bool activeIsA, bool? useLighting, string blendShapeA, string blendShapeB)
        {
            // Exactly one side is active: activeIsA true makes A active and B inactive.
            ApplyToFaceView(activeIsA, !activeIsA, useLighting, blendShapeA, blendShapeB);
        }

        public void ApplyToFaceView(bool activeA, bool activeB, bool? useLighting, string blendShapeA, string blendShapeB)
        {
            // Without an explicit choice, lighting is derived from the stamps and is on for
            // anything but a SliceAnimationSet. The right side is checked last and wins when both
            // are set; with no stamps the value stays null and becomes false. Both infos entries
            // must already exist, i.e. ShowFace has run for both sides.
            if (!useLighting.HasValue)
            {
                if (infos[LEFT].stamp != null)
                    useLighting = !(infos[LEFT].stamp.gfxResourceId.getResource() is SliceAnimationSet);
                if (infos[RIGHT].stamp != null)
                    useLighting = !(infos[RIGHT].stamp.gfxResourceId.getResource() is SliceAnimationSet);
            }
            this.useLighting = useLighting.GetValueOrDefault();

            // Points the face view at the owning scene before handing it the guid, motion and flip
            // of both sides.
            GameMain.instance.mapScene.faceView.mapScene = spManager.owner;
            GameMain.instance.mapScene.ShowFace(
                infos[LEFT].guid, infos[LEFT].motion, infos[LEFT].flip,
                infos[RIGHT].guid, infos[RIGHT].motion, infos[RIGHT].flip,
                activeA, activeB,
                 this.useLighting, blendShapeA, blendShapeB);
        }

        internal void Update()
        {
            UpdateImpl(infos[LEFT], true);
            UpdateImpl(infos[RIGHT], false);
        }

        void UpdateImpl(FaceInfo info, bool isA)
        {
            int spriteId = isA ? DIALOGUE_SPRITE_A : DIALOGUE_SPRITE_B;

            if (info != null)
            {
                info.ApplyNextAnimation();
                // A hide completes only after the Out motion has played to its end; then both the
                // sprite slot and the face view drop this side.
                if (info.animation.isEndPlaying &&
                    info.toHide)
                {
                    info.visible = false;
                    info.toHide = false;
                    spManager.Hide(spriteId);
                    GameMain.instance.mapScene.faceView.HideFace(isA);
                }
                else
                {
                    info.animation.update(true, -1f);

                    // Find top layer
                    var node = info.animation.NodeList?.FirstOrDefault(x => info.animation.sprite.getLayerInfo((int)x.index).type == NSprite.LayerSettings.LayerType.Sheet);
                    // Uses the first node whose layer is a Sheet layer; when there is none, both
                    // renderers keep their last transform.
                    if (node != null)
                    {
                        Vector2 pos = spManager.owner.GetDialougueFacePositions(isA);
                        // Node values that are missing fall back to a default PosDef, ScaleDef and
                        // ColorDef.
                        NSprite.PosDef commonPos = node.pos ?? new NSprite.PosDef();
                        NSprite.ScaleDef scale = node.scale ?? new NSprite.ScaleDef();
                        NSprite.ColorDef c = node.color ?? new NSprite.ColorDef();
                        // Node scale is a percentage of the side's base scale, e.g. scaleX -100
                        // (flipped) with node x 90 gives -90; the node position is added to the
                        // face position to get the offset.
                        var x = (int)(info.scaleX * scale.x / 100.0f);
                        var y = (int)(info.scaleY * scale.y / 100.0f);
                        var color = c.GetColor();
                        var offsetX = (int)pos.X + commonPos.x;
                        var offsetY = (int)pos.Y + commonPos.y;
                        spManager.Move(spriteId, x, y, 0, color, offsetX, offsetY);

                        // The same transform goes to the face view, so both renderers follow the
                        // animation.
                        GameMain.instance.mapScene.faceView.SetModify(isA, x, y, color, commonPos.x, commonPos.y);
                    }
                }
            }
        }

        public void DrawFace()
        {
            // Without dialogue z-ordering, both sides are drawn here; with it, a side is skipped
            // while the layout's character node for that side is visible, and a missing node
            // counts as not visible.
            if (LayoutStateDialogue.UseDialogueCharacterZOrder == false)
            {
                DrawFace(true);
                DrawFace(false);
            }
            else
            {
                if (LayoutStateDialogue.leftChrNode?.IsVisible != true)
                    DrawFace(true);
                if (LayoutStateDialogue.rightChrNode?.IsVisible != true)
                    DrawFace(false);
            }
        }

        public void DrawFace(bool isA)
        {
            int spriteId = isA ? DIALOGUE_SPRITE_A : DIALOGUE_SPRITE_B;

            spManager.Draw(spriteId, spriteId + 1);

            // The face view for a side is drawn after that side's sprite slot.
            GameMain.instance.mapScene.faceView.DrawFace(isA);
        }
    }
}
