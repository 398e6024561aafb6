/*
 * Plays a sprite made of named motions, each an NSprite effect drawn as billboard planes, and for
 * motions named like "base_angle" picks the directional variant closest to the sprite's current
 * rotation. The constructor builds the motion dictionary, groups angle variants by base name and
 * sizes the slot array for the largest group. playMotion resolves a name, spreads that group's
 * variants into equal angle slots and fills empty slots from neighbours. draw swaps slots when the
 * angle changes, then lets the nested EffectMotion place its planes, grow its bounds and advance
 * its timeline, counting completed loops. EffectMotion builds its planes lazily on first
 * initialize or draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpBrimeTix;
using SharpZalvabexMath;
using SharpZalvabexPhysics;
using Mellero.Common;
using Mellero.Common.Resource;
using Texture = Mellero.Common.Resource.Texture;
using static Mellero.Common.Resource.SliceAnimationSet;

namespace Mellero.Engine
{
    public class MapSprite : Drawable
    {
        /// <summary>
        /// Every motion keyed by its full name, including angle variants such as "walk_90".
        /// </summary>
        private Dictionary<string, EffectMotion> motionDic = new Dictionary<string, EffectMotion>();

        private ushort pickupID;
        private Catalog catalog;
        private Matrix4 mL2w = Matrix4.identity();
        private float scale = 1.0f;
        private string firstMotionName;
        /// <summary>
        /// Base name to its (angle in degrees, motion) variants; stays null when no motion name
        /// carries a numeric suffix.
        /// </summary>
        private Dictionary<string, List<KeyValuePair<int, EffectMotion>>> angleMotionDic;
        /// <summary>
        /// Direction slots for the playing motion; slot i covers angle i * 360 / divideCnt. Its
        /// length is the largest divide count of any group, so every group fits.
        /// </summary>
        private EffectMotion[] angleMotions;
        /// <summary>
        /// Number of slots in use for the current motion; 1 means a single motion with no
        /// direction.
        /// </summary>
        private int divideCnt;
        /// <summary>
        /// Angle last used to pick a slot, so draw only re-selects when the angle has changed.
        /// </summary>
        private float prevAngle;
        private string currentMotionName;
        private EffectMotion currentMotion;
        private bool isVisibility = true;
        private float angle;

        /// <summary>
        /// Initializes the first dictionary entry so its planes exist, then returns the physics
        /// object of its first plane, or null when it has no nodes.
        /// </summary>
        public PhysicsObject getPhysicsObject()
        {
            if (this.motionDic.Count == 0) return null;
            var firstMotion = this.motionDic.FirstOrDefault().Value;
            firstMotion.initialize();
            return firstMotion.getPhysicsObject();
        }

        /// <summary>
        /// Counts loops of the current motion since the last playMotion call that changed the
        /// motion.
        /// </summary>
        internal int loopCount;
        internal bool IsPlayMotion
        {
            get
            {
                return this.currentMotion != null;
            }
        }

        internal int PlayTime
        {
            get
            {
                // Milliseconds derived from the motion's timeline; 0 when nothing plays.
                return this.currentMotion?.PlayTime ?? 0;
            }
        }

        public MapSprite(ushort inPickupID, NSpriteSet inSpriteSet = null, bool inAutoPlay = false, Catalog inCatalog = null)
        {
            pickupID = inPickupID;
            // An explicit catalog wins; otherwise the shared Catalog.sInstance is used.
            catalog = inCatalog != null ? inCatalog : Catalog.sInstance;
            loopCount = 0;

            if (inSpriteSet != null)
            {
                foreach (NSpriteSet.Motion motion in inSpriteSet.motions)
                {
                    string inName = motion.name;
                    NSprite inEffect = motion.sprite.getResource(null) as NSprite;

                    // Dictionary.Add throws on a duplicate name, so each motion name in the set
                    // must be unique.
                    addMotion(inName, inEffect);

                    string angleBaseName = getAngleBaseName(inName, out int inAngle);
                    if (firstMotionName == null)
                    {
                        // The first motion becomes the fallback, stored as its base name when it
                        // is an angle variant, so "walk_90" records "walk".
                        firstMotionName = angleBaseName != null ? angleBaseName : inName;
                    }

                    if (angleBaseName != null)
                    {
                        if (angleMotionDic == null)
                        {
                            angleMotionDic = new Dictionary<string, List<KeyValuePair<int, EffectMotion>>>();
                        }

                        if (!angleMotionDic.ContainsKey(angleBaseName))
                        {
                            angleMotionDic.Add(angleBaseName, new List<KeyValuePair<int, EffectMotion>>());
                        }

                        angleMotionDic[angleBaseName].Add(new KeyValuePair<int, EffectMotion>(inAngle, motionDic[inName]));
                    }
                }

                // Starts at 1 so the slot array always has room for a single motion without
                // direction.
                int divCntMax = 1;
                if (angleMotionDic != null)
                {
                    foreach (string angleMotionName in angleMotionDic.Keys)
                    {
                        List<KeyValuePair<int, EffectMotion>> angleMotion = angleMotionDic[angleMotionName];
                        int divCnt = this.getDivideCount(angleMotion);
                        
                        if (divCntMax < divCnt)
                        {
                            divCntMax = divCnt;
                        }
                    }
                }

                this.angleMotions = new EffectMotion[divCntMax];

                // With inAutoPlay the first listed motion starts at once, by its full name.
                if (inAutoPlay && inSpriteSet.motions.Count > 0)
                {
                    playMotion(inSpriteSet.motions[0].name);
                }
            }
            else
            {
                // Without a sprite set one slot is still needed for motions added later with
                // addMotion.
                this.angleMotions = new EffectMotion[1];
            }
        }

        public void finalize()
        {
            // Release is called before the motions are finalized and the dictionary cleared.
            Release();
            foreach (var motion in motionDic)
            {
                motion.Value.finalize();
            }
            motionDic.Clear();
            angleMotions = null;
            // Resetting the name lets a later playMotion call with the previous name pass its
            // change check.
            currentMotionName = "";
            currentMotion = null;
        }

        public void stopPickup(bool flg)
        {
            if (currentMotion != null)
            {//当たり判定が不要はときは消すようにしたのでプレビュー対応
                currentMotion.stopPickup(flg);
            }
        }

        public void setDisplayID(uint id)
        {
            // Every motion, playing or not, takes the ID; EffectMotion also stores it for planes
            // it creates later.
            foreach (var m in this.motionDic)
            {
                m.Value.setDisplayID(id);
            }
        }

        public void setScale(float inScale)
        {
            this.scale = inScale;
        }

        public void setL2W(Matrix4 m, float inAngle = 0.0f)
        {
            mL2w = m;
            // The C# remainder keeps the sign, so the stored angle lies between -360 and 360, e.g.
            // 450 becomes 90 and -90 stays -90; getMotion maps both signs into a slot.
            angle = inAngle % 360.0f;
        }

        public Vector3 getPosition()
        {
            return mL2w.translation();
        }

        public void setVisibility(bool inIsVisibility)
        {
            isVisibility = inIsVisibility;
            if (currentMotion != null)
            {
                currentMotion.setVisibility(isVisibility);
                // Drawing with no render and zero elapsed pushes the new visibility to the planes
                // now without advancing the animation.
                currentMotion.draw(null, mL2w, scale, 0);
            }
        }

        public override void Draw(Render scn)
        {
            // Uses a fixed step of one 60th of a second; EffectMotion.draw turns it into one
            // frame.
            draw(scn, 1.0f / 60.0f);
        }

        public void draw(Render scn, float elapsed)
        {
            if (currentMotion == null) return;

            // A slot is re-selected only when the angle differs from the one last used.
            if (this.angleMotions != null && angle != prevAngle)
            {
                var newMotion = getMotion(angle);
                if (currentMotion != newMotion)
                {
                    setCurrentMotion(newMotion);
                }
                prevAngle = angle;
            }

            // EffectMotion.draw returns true when a repeating motion restarts or a one-shot motion
            // has just reached its end.
            if (currentMotion.draw(scn, mL2w, scale, elapsed))
            {
                loopCount++;
            }
        }

        public void addMotion(string inName, NSprite inEffect)
        {
            motionDic.Add(inName, new EffectMotion(inEffect, pickupID, catalog));
        }

        public void preloadMotion(string inName)
        {
            if (motionDic.ContainsKey(inName))
                motionDic[inName].initialize();
        }

        private string getAngleBaseName(string inName, out int outAngle)
        {
            // Splits at the last underscore; the suffix must parse as an int and the base must be
            // non-empty, so "walk_90" gives "walk" and 90, while "walk" and "_90" give null.
            int separatorIndex = inName.LastIndexOf('_');

            if (separatorIndex > 0 && int.TryParse(inName.Substring(separatorIndex + 1), out outAngle))
            {
                return inName.Substring(0, separatorIndex);
            }
            outAngle = 0;
            return null;
        }

        private string getAngleBaseName(string inName)
        {
            return getAngleBaseName(inName, out int _);
        }

        private int getDivideCount(List<KeyValuePair<int, EffectMotion>> inList)
        {
            // Candidate slot counts; for each angle the first candidate whose step (360 / c)
            // divides it is taken, and the largest over all angles wins.
            var divCandidates = new int[] { 2, 4, 8, 24, 36, 72, 360 };
            int divCnt = 0;

            foreach (var angleMotion in inList)
            {
                int angle = angleMotion.Key;

                foreach (int c in divCandidates)
                {
                    // Example: angles 0, 90, 180 and 270. 0 and 180 match c = 2 (step 180), while
                    // 90 and 270 first match c = 4 (step 90), so the result is 4. Any integer
                    // matches c = 360 at the latest, and an empty list gives 0.
                    if (angle % (360 / c) == 0)
                    {
                        if (divCnt >= c)
                        {
                            break;
                        }
                        divCnt = c;
                        break;
                    }
                }
            }

            return divCnt;
        }

        private EffectMotion getMotion(float inAngle)
        {
            if (this.divideCnt == 1)
            {
                return this.angleMotions[0];
            }
            // Slots run the other way from the angle. With divideCnt 4 and an angle of 100, (260 %
            // 360) * 4 / 360 = 2.89, index 2 with remainder 0.89, which rounds up to slot 3. At
            // exactly 0.5 it stays on the lower slot, and the modulo wraps the top slot back to 0.
            float angle = ((360 - inAngle) % 360) * this.divideCnt / 360.0f;
            int index = (int)angle;
            float subAngle = angle - index;
            if (subAngle > 0.5f)
            {
                index = (index + 1) % this.divideCnt;
            }
            return this.angleMotions[index];
        }

        #region Motion

        public void playMotion(string inName)
        {
            var motionName = inName;
            // Calling it again with the same name does nothing, so the motion does not restart and
            // loopCount keeps counting.
            if (this.currentMotionName != motionName)
            {
                this.currentMotionName = motionName;
                // An unknown name, neither a full name nor a base name, falls back to the first
                // motion's name. currentMotionName still records the requested name.
                if (this.firstMotionName != null && !this.motionDic.ContainsKey(motionName) &&
                    (this.angleMotionDic == null || !this.angleMotionDic.ContainsKey(motionName)))
                {
                    motionName = this.firstMotionName;
                }

                if (this.angleMotionDic != null && this.angleMotionDic.ContainsKey(motionName))
                {
                    var angleMotions = this.angleMotionDic[motionName];
                    // The divide count is recomputed for this group alone and never exceeds the
                    // array length set in the constructor.
                    this.divideCnt = getDivideCount(angleMotions);
                    for (int i = 0; i < this.divideCnt; i++)
                    {
                        // Slots left over from a previous group are cleared, so only this group's
                        // variants can fill them.
                        this.angleMotions[i] = null;
                    }
                    foreach (var angleMotion in angleMotions)
                    {
                        // Each variant goes into the slot of its angle; with divideCnt 4 the step
                        // is 90, so angle 270 lands in slot 3.
                        this.angleMotions[angleMotion.Key / (360 / divideCnt)] = angleMotion.Value;
                    }
                    for (int i = 0; i < this.divideCnt; i++)
                    {
                        // An empty slot copies the nearest filled slot, searching up to half the
                        // ring away and checking the lower neighbour before the upper one. Slots
                        // are filled in ascending order, so a lower slot filled earlier in this
                        // loop also counts.
                        if (this.angleMotions[i] == null)
                        {
                            int length = this.divideCnt;
                            for (int j=0; j<= length/2; j++)
                            {
                                this.angleMotions[i] = this.angleMotions[(i - j + length) % length];
                                if (this.angleMotions[i] != null) break;
                                this.angleMotions[i] = this.angleMotions[(i + j + length) % length];
                                if (this.angleMotions[i] != null) break;
                            }
                        }
                    }
                    // The slot is picked from prevAngle, the angle last used; draw corrects it on
                    // the next frame if the angle has changed since then.
                    this.setCurrentMotion(getMotion(this.prevAngle));
                }
                else
                {
                    this.divideCnt = 1;
                    // The full name is tried first. Otherwise the dictionary's first enumerated
                    // motion is used, and with no motions at all nothing plays.
                    if (this.motionDic.ContainsKey(motionName))
                    {
                        this.angleMotions[0] = this.motionDic[motionName];
                    }
                    else if (motionDic.Count > 0)
                    {
                        var enumerator = this.motionDic.Values.GetEnumerator();
                        enumerator.MoveNext();
                        this.angleMotions[0] = enumerator.Current;
                    }
                    else
                    {
                        this.angleMotions[0] = null;
                    }
                    this.setCurrentMotion(this.angleMotions[0]);
                }
                this.loopCount = 0;
            }
        }

        private void setCurrentMotion(EffectMotion inMotion)
        {
            // Stopping hides the old motion's planes so two motions are never shown together.
            if (currentMotion != null)
            {
                currentMotion.stop();
            }
            currentMotion = inMotion;
            // play restarts the drawer's timeline when it already exists; otherwise the next draw
            // creates it.
            currentMotion?.play();
            currentMotion?.setVisibility(isVisibility);
        }

        public void getBound(ref Vector3 refMin, ref Vector3 refMax)
        {
            if (currentMotion != null)
            {
                // Draws once with zero elapsed to refresh the stored bounds before they
                // are read.
                currentMotion.draw(null, mL2w, scale, 0);
                currentMotion.getBound(ref refMin, ref refMax);
            }
        }

        public void setDrawHidden(bool flg)
        {
            // Applied to every motion; each also stores the flag for planes it creates later.
            foreach (var m in this.motionDic)
            {
                m.Value.setDrawHidden(flg);
            }
        }

        #region Effect Motion

        /// <summary>
        /// One NSprite motion drawn as a list of billboard planes, one per node of its
        /// EffectDrawer, with bounds that grow as its cells are drawn.
        /// </summary>
        class EffectMotion
        {
            NSprite sprite;
            ushort pickupID;
            Catalog catalog;

            bool drawHiddenFlg = false;
            EffectDrawer drawer;
            bool patternAnimation;
            List<BillboardChar> planes;
            Vector3 minBound;
            Vector3 maxBound;
            uint displayID = GameMain.sDefaultDisplayID;
            bool isVisibility;
            /// <summary>
            /// Length of the timeline in milliseconds at 60 frames per second.
            /// </summary>
            public int PlayTime { get; private set; }

            public EffectMotion(NSprite inSprite, ushort inPickupID, Catalog inCatalog)
            {
                sprite = inSprite;
                pickupID = inPickupID;
                catalog = inCatalog;
                // Needs a non-empty timeline. Integer maths: a last timing of 59 gives (59 + 1) *
                // 1000 / 60 = 1000 ms.
                this.PlayTime = (inSprite.timeline[inSprite.timeline.Count - 1].timing + 1) * 1000 / 60;
            }

            public void initialize()
            {
                // Runs once; a non-null drawer means the planes already exist.
                if (drawer != null) return;

                drawer = new EffectDrawer(sprite, catalog != null ? catalog : Catalog.sInstance);

                List<Texture> textures = drawer.Textures;

                List<NSprite.NodeDef> nodes = drawer.NodeList;
                planes = new List<BillboardChar>(nodes.Count);
                // Pattern-animated sprites take billboard mode 17 and have their vertical offset
                // corrected for node scale in draw.
                patternAnimation = sprite.ShaderName == "2dchar_lit";

                foreach (NSprite.NodeDef node in nodes)
                {
                    BillboardChar plane = new BillboardChar(48, sprite.ShaderName, Guid.Empty);
                    plane.setColor(1.0f, 1.0f, 1.0f, 1.0f);
                    plane.setPickupID(pickupID);
                    plane.setDisplayID(displayID);
                    plane.setDrawHidden(drawHiddenFlg);
                    plane.setBillboardMode(patternAnimation ? 17u : 16u);

                    // Each texture is registered under its index as a string, so a node's
                    // graphicIndex can select it; null textures are skipped, which keeps the
                    // indices of the rest.
                    for (int i = 0; i < textures.Count; i++)
                    {
                        Texture tex = textures[i];
                        if(tex != null)
                            plane.addMotion(tex.guId, i.ToString(), (uint)tex.slice, (uint)tex.hsliceParam, (uint)tex.vsliceParam, 0, 0, 0, 0);
                    }

                    if (node.cell != null)
                    {
                        var texIndex = node.cell.graphicIndex;
                        // The cell is applied only when its index is within the texture list,
                        // which is why a missing index is tolerated.
                        if (texIndex < textures.Count)
                        {
                            plane.play(texIndex.ToString());
                            plane.setXY((int)node.cell.srcX, (int)node.cell.srcY);
                        }
                    }
                    //最初にアンチエイリアスチェックが入って見た目が変わるのでマテリアルだけ作って管理配列にプールされないようにする
                    plane.setVisibility(false);

                    planes.Add(plane);
                }
            }

            /// <summary>
            /// Unlike the display ID and draw-hidden flag, this setting is not stored, so only
            /// existing planes receive it.
            /// </summary>
            public void stopPickup(bool flg)
            {// 本来は、setPickupIDにしたかったが、effectliblary,中の変更をせずに実現しようと思ったら
             // 上のようになってしまった。
                if (planes != null)
                {
                    foreach (BillboardChar bc in planes)
                    {
                        bc.stopPickup(flg);
                    }
                }
            }

            public void setDisplayID(uint inDisplayID)
            {
                displayID = inDisplayID;
                if (planes != null)
                {
                    foreach (BillboardChar bc in planes)
                    {
                        bc.setDisplayID(inDisplayID);
                    }
                }
            }

            internal void setScale(float scaleX)
            {
                if (planes != null)
                {
                    foreach (BillboardChar bc in planes)
                    {
                        bc.setScale(scaleX);
                    }
                }
            }

            public void setVisibility(bool inIsVisibility)
            {
                // Only stored here; draw applies it to the planes.
                this.isVisibility = inIsVisibility;
            }

            public void update(float elapsed)
            {
                // Advances the drawer by the given number of frames.
                this.drawer.update(GameMain.sIsPlayEngine, elapsed);
            }

            public bool draw(SharpBrimeTix.Render scn, Matrix4 inL2w, float scale, float elapsed)
            {
                // Drawing creates the planes on first use, so a motion needs no explicit
                // initialize.
                if (drawer == null) initialize();
                if (planes == null) return false;

                List<Texture> textures = drawer.Textures;

                // Planes and drawer.NodeList were built together in initialize, so the same index
                // refers to the same node.
                for (int i = 0; i < planes.Count; i++)
                {
                    // これらは null であってはならない。作ったところで必ず代入すること。
                    NSprite.NodeDef node = drawer.NodeList[i];
                    BillboardChar plane = planes[i];

                    NSprite.PosDef pos = node.pos  != null ? node.pos : new NSprite.PosDef();
                    NSprite.ScaleDef scaling = node.scale != null ? node.scale : new NSprite.ScaleDef();

                    // A node without scale data is drawn at 100 percent on both axes.
                    if (node.scale == null)
                    {
                        scaling.x = scaling.y = 100.0f;
                    }

                    //scene,setting2dmotionの型をインスペクタのキャラクターのように選択できるようにしたため、bumpかどうかによる分岐を廃止
                    //最後の/scaling.yの部分はエフェクトエディタの形式に整合性を合わせるためだけの処理
                    plane.setScale(scale * scaling.x / 100.0f, scale * scaling.y / 100.0f);
                    // Node positions are divided by 48 and y is negated; the z offset is not
                    // multiplied by the sprite scale.
                    float py = -scale * pos.y / 48;
                    if (patternAnimation)
                    {
                        // Example: pos.y 96, scale 1 and scaling.y 200 gives -96 / 48 = -2, then
                        // -2 / 2 = -1.
                        py /= scaling.y / 100;
                    }
                    // Parent transform, then node offset, then node rotation converted from
                    // degrees to radians.
                    plane.getPhysicsObject().setLocalMatrix(
                        inL2w *
                        Matrix4.translate(scale * pos.x / 48, py, pos.z / 48) *
                        Matrix4.rotateZ(node.rotate.angle * (float)Math.PI / 180.0f)
                        );
                    // Node colour channels are 0 to 255 and are scaled to 0 to 1.
                    plane.setColor(node.color.r / 255.0f, node.color.g / 255.0f, node.color.b / 255.0f, node.color.a / 255.0f);

                    bool exist_cell = false;
                    if (node.cell != null)
                    {
                        var texIndex = node.cell.graphicIndex;
                        if (texIndex < textures.Count && textures[texIndex] != null)
                        {
                            plane.play(texIndex.ToString());
                            plane.setXY((int)node.cell.srcX, (int)node.cell.srcY);
                            exist_cell = true;

                            // Half the cell size in units, scaled by the node; the sign does not
                            // matter since all four corners are taken.
                            float divWidth = -textures[texIndex].GetDivWidth() / 48 / 2 * scaling.x / 100.0f;
                            float divHeigth = -textures[texIndex].GetDivHeight() / 48 / 2 * scaling.y / 100.0f;

                            var m = Microsoft.Xna.Framework.Matrix.CreateRotationZ(node.rotate.angle * (float)Math.PI / 180.0f);
                            Microsoft.Xna.Framework.Vector2[] transformedVertexes = {
                                Microsoft.Xna.Framework.Vector2.Transform(new Microsoft.Xna.Framework.Vector2(divWidth, divHeigth), m),
                                Microsoft.Xna.Framework.Vector2.Transform(new Microsoft.Xna.Framework.Vector2(-divWidth, divHeigth), m),
                                Microsoft.Xna.Framework.Vector2.Transform(new Microsoft.Xna.Framework.Vector2(divWidth, -divHeigth), m),
                                Microsoft.Xna.Framework.Vector2.Transform(new Microsoft.Xna.Framework.Vector2(-divWidth, -divHeigth), m)
                            };
                            // The corners are moved by the node offset, without the sprite scale,
                            // and only x and y widen the bounds. Nothing in this class resets
                            // them, so they hold the extremes of every cell drawn so far.
                            foreach (var v in transformedVertexes)
                            {
                                float vx = v.X + pos.x / 48;
                                float vy = v.Y - pos.y / 48;

                                minBound.x = vx < minBound.x ? vx : minBound.x;
                                minBound.y = vy < minBound.y ? vy : minBound.y;
                                maxBound.x = vx > maxBound.x ? vx : maxBound.x;
                                maxBound.y = vy > maxBound.y ? vy : maxBound.y;
                            }
                        }
                    }
                    //最初にアンチエイリアスチェックが入って見た目が変わるのでマテリアルだけ作って管理配列にプールされないようにする
                    plane.setVisibility(isVisibility && exist_cell);
                }

                // A zero step redraws without advancing time, as getBound and setVisibility need.
                if (elapsed == 0.0f) return false;

                // Read before updating so a change from running to ended during this call can be
                // detected.
                bool isEndPlaying = drawer.isEndPlaying;

                if (isEndPlaying && sprite.AnimationType == Item.AnimationType.RepeatLoop)
                {
                    // A repeating motion that has ended restarts from the beginning, and the
                    // restart counts as a loop.
                    drawer.initialize();
                    this.update(-1.0f);
                    return true;
                }
                else
                {
                    // Seconds become frames, so one 60th of a second advances one frame. True is
                    // returned only on the call where the motion ends.
                    this.update(elapsed * 60.0f);
                    return !isEndPlaying && this.drawer.isEndPlaying;
                }
            }

            public void finalize()
            {
                if (planes != null)
                {
                    foreach (BillboardChar plane in planes)
                    {
                        // Each plane is disposed before the drawer is finalized.
                        plane.Dispose();
                    }
                }
				if (this.drawer != null)
				    this.drawer.finalize();
            }

            #region パーティクル&ブレス用メソッド
            internal void play()
            {
                if (this.drawer != null)
                {
                    // Restarts the timeline at frame zero; with no drawer yet, nothing happens
                    // until draw creates it.
                    this.drawer.initialize();
                    this.drawer.update(false, 0.0f);
                }
            }

            internal void stop()
            {
                if (planes != null)
                {
                    foreach (BillboardChar plane in planes)
                    {
                        plane.setVisibility(false);
                    }
                }
            }

            internal void getBound(ref Vector3 refMin, ref Vector3 refMax)
            {
                // Returns the bounds gathered by draw, relative to the node origin rather than the
                // world.
                refMin = minBound;
                refMax = maxBound;
            }

            internal void setDrawHidden(bool flg)
            {
                // Stored so planes created later by initialize receive the same flag.
                drawHiddenFlg = flg;
                if (planes != null)
                {
                    foreach (BillboardChar plane in planes)
                    {
                        plane.setDrawHidden(flg);
                    }
                }
            }

            internal void setOverrideColor(SharpBrimeTix.Color c)
            {
                if (planes != null)
                {
                    foreach (BillboardChar plane in planes)
                    {
                        plane.setOverrideColor(c.r, c.g, c.b, c.a);
                    }
                }
            }
            #endregion


            #region BULLET製合成影のためのゲッター

            internal void setOpacityMultiplier(float v)
            {
                if (planes != null)
                {
                    foreach (BillboardChar plane in planes)
                    {
                        plane.setOpacityMultiplier(v);
                    }
                }
            }

            public PhysicsObject getPhysicsObject()
            {
                // Needs initialize to have run, since planes is null before that.
                if (this.planes.Count == 0) return null;

                return this.planes[0].getPhysicsObject();
            }
            #endregion
        }
        #endregion

        #endregion

        public bool contains2dMotion(string inName)
        {
            // True for either a base name of angle variants or a full motion name, the two forms
            // playMotion accepts.
            return ((this.angleMotionDic != null && this.angleMotionDic.ContainsKey(inName)) ||
                this.motionDic.ContainsKey(inName));
        }
        public void setOverrideColor(SharpBrimeTix.Color c)
        {
            // Needs a playing motion; only the current motion's planes are changed.
            this.currentMotion.setOverrideColor(c);
        }

        public void setOpacityMultiplier(float v)
        {
            // Like the colour override, it needs a playing motion and affects only its planes.
            this.currentMotion.setOpacityMultiplier(v);
        }
    }

}
