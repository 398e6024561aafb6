/*
 * Wraps one BillboardChar, the plane that shows a 2D character on the map. The constructor builds
 * the plane, and most methods hand their arguments straight to it. setL2W stores the world matrix,
 * which getPosition reads back, and moves the plane's physics object at once. Draw moves that
 * physics object again, but only once a texture is set. isHit tests a point in screen space
 * against a box that it trims, widens and projects with the battle camera. finalize releases the
 * texture and disposes the plane.
 */
using System;
using SharpBrimeTix;
using SharpZalvabexMath;
using SharpZalvabexPhysics;

using Microsoft.Xna.Framework;
using Mellero.Common.Rom;
using Mellero.Common.Resource;
using Mellero.Common.GameData;
using Mellero.Common;
using Vector2 = SharpZalvabexMath.Vector2;
using Vector3 = SharpZalvabexMath.Vector3;

namespace Mellero.Engine
{
    public class MapBillboard : Drawable
    {
        private const float BIL_ADJUST_LIMIT = 3.0f;    //当たり判定補正上限

        /// <summary>
        /// Six vertices. isHit reads entry 2 as the lower corner of its box and entry 1 as the
        /// upper corner.
        /// </summary>
        private SharpBrimeTix.VertexPositionTextureColor[] vertices;

        public Microsoft.Xna.Framework.Vector2 sz;

        /** World transformation matrix */
        public Matrix4 mL2w;

        private SharpBrimeTix.Texture mTex = null;

        /** 表示レイヤー */
        public int layer;

        /** ブレンドタイプ */
        public BLENDTYPE blend;

        private SharpBrimeTix.BillboardChar plane;

        /** 色 */
        public SharpBrimeTix.Color color = SharpBrimeTix.Color.White;

        /// <summary>
        /// Set by play to the name it was given, whether or not force was set.
        /// </summary>
        public string lastMotion = null;

        /// <summary>
        /// Read from the plane on every access; nothing is cached here.
        /// </summary>
        public int loopCount { get { return plane.getLoopCount(); } }

        /// <summary>
        /// The plane starts in opaque white with the given pickup id and billboard mode. layer
        /// starts at -1, and the vertex array holds six default entries.
        /// </summary>
        public MapBillboard(uint resolution, Guid assetID, ushort pickupid=0xffff, uint mode=0, bool useAlpha=false, bool useLighting=true)
        {
            plane = new BillboardChar(resolution, useAlpha, useLighting, assetID);

            plane.setColor(1, 1, 1, 1);
            plane.setPickupID(pickupid);
            plane.setBillboardMode(mode);


            this.vertices = new VertexPositionTextureColor[6];
            this.layer = -1;
        }

        public void setResolution(uint resolution)
        {
            plane.setResolution(resolution);
        }

        public void setBillboardMode(uint mode)
        {
            plane.setBillboardMode(mode);
        }

        /// <summary>
        /// Builds a flat box whose base is centred on the origin. For a plane of size 2 by 3, min
        /// is (-1, 0, 0) and max is (1, 3, 0).
        /// </summary>
        public void getBound(ref Vector3 refMin, ref Vector3 refMax)
        {
            Vector2 planeSize = new Vector2();
            plane.getSize(ref planeSize);

            refMin.x = -planeSize.x / 2.0f;
            refMin.y = 0;
            refMin.z = 0;
            refMax.x = planeSize.x / 2.0f;
            refMax.y = planeSize.y;
            refMax.z = 0;
        }

        public void addMotion(string name, Guid tex, Mellero.Common.Resource.Texture.Slice slice, uint divX, uint divY, uint speed, uint type, float angle, float offset)
        {
            // The name goes after the texture guid here, and slice is passed as its uint value.
            plane.addMotion(tex, name, (uint)slice, divX, divY, speed, type, angle, offset);
        }

        public void play(string name, bool force=false)
        {
            plane.play(name,force);

            lastMotion = name;
        }

        public void setTopViewMode(bool flg)
        {
            plane.setTopViewMode(flg);
        }

        public void setVisibility(bool flg)
        {
            plane.setVisibility(flg);
        }

        public void stopPickup(bool flg)
        {
            plane.stopPickup(flg);
        }

        public void setDisplayID(uint id)
        {
            plane.setDisplayID(id);
        }

        internal void setFlip(bool flipH, bool flipV)
        {
            plane.setFlip(flipH, flipV);
        }

        /** スケールの変更 */
        public void setScale(float scaleX, float scaleY = 1)
        {
            if (plane != null)
                plane.setScale(scaleX, scaleY);
        }

        /// <summary>
        /// Runs Release from Drawable, then releases the texture if one is set, then disposes the
        /// plane. Every forwarding method still calls the disposed plane after this.
        /// </summary>
        public void finalize()
        {
            Release();
            if (mTex != null) mTex.Release();
            plane.Dispose();
        }

        /** L_2_Wマトリックスを設定 */
        public void setL2W(Matrix4 m)
        {
            // Keeping the matrix lets getPosition and Draw reuse it later. The collider follows
            // straight away rather than at the next draw.
            this.mL2w = m;

            //Collider移動
            plane.getPhysicsObject().setLocalMatrix(m);
        }

        /** 座標を取得する */
        public Vector3 getPosition()
        {
            return this.mL2w.translation();
        }

        public override void Draw(Render scn)
        {
            if (mTex == null) return;
            // With no texture this returns early, so the collider keeps whatever matrix setL2W
            // last gave it.
            plane.getPhysicsObject().setLocalMatrix(mL2w);

        }

        Vector3[] updateVertices(Render scn)
        {
            return null;
        }

        /// <summary>
        /// スクリーン座標での当たり判定
        /// </summary>
        /// <param name="inPos"></param>
        /// <param name="offset"></param>
        /// <param name="inMaxSize"></param>
        /// <returns>true:ヒット</returns>
        public bool isHit( SharpZalvabexMath.Vector3 inPos, SharpZalvabexMath.Vector3 offset, SharpZalvabexMath.Vector3 inMaxSize )
        {
            // Both corners are shifted by offset before any trimming.
            Vector3 tmin = vertices[2].pos + offset;
            Vector3 tmax = vertices[1].pos + offset;

            // tCenter holds the box's extent on each axis, tmax minus tmin.
            Vector3 tCenter = tmax - tmin;
            // An axis longer than inMaxSize is cut equally from both ends, so its middle stays
            // put. An extent of 4 with a maximum of 2 moves each end in by 1.
            if (tCenter.x > inMaxSize.x)
            {
                float tExLen = tCenter.x - inMaxSize.x;
                tExLen /= 2.0f;

                tmin.x += tExLen;
                tmax.x -= tExLen;
            }

            if (tCenter.y > inMaxSize.y)
            {
                float tExLen = tCenter.y - inMaxSize.y;
                tExLen /= 2.0f;

                tmin.y += tExLen;
                tmax.y -= tExLen;
            }

            if (tCenter.z > inMaxSize.z)
            {
                float tExLen = tCenter.z - inMaxSize.z;
                tExLen /= 2.0f;

                tmin.z += tExLen;
                tmax.z -= tExLen;
            }

            // 下限チェック
            {
                //x
                if (tmax.x - tmin.x < 1.0f)
                {
                    // Only x and y are widened about their middle to at least one unit. A width of
                    // 0.4 gives tDx 0.3, so the box becomes 1.0 wide.
                    float tDx = (1.0f - (tmax.x - tmin.x)) * 0.5f;
                    tmax.x += tDx;
                    tmin.x -= tDx;
                }


                //y
                if (tmax.y - tmin.y < 1.0f)
                {
                    float tDy = (1.0f - (tmax.y - tmin.y)) * 0.5f;
                    tmax.y += tDy;
                    tmin.y -= tDy;
                }
            }



            int tMinX = 0;
            int tMinY = 0;
            // Projects the lower corner to pixel coordinates with the battle sequence manager's
            // camera and the screen size.
            Util.getScreenPos(BattleSequenceManagerBase.Get().GetCameraProjectionMatrix(), BattleSequenceManagerBase.Get().GetCameraViewMatrix(),
                new Vector3(tmin.x, tmin.y, tmin.z),
                out tMinX, out tMinY, Graphics.ScreenWidth, Graphics.ScreenHeight);

            Microsoft.Xna.Framework.Vector3 tMin = new Microsoft.Xna.Framework.Vector3(tMinX, tMinY, 0);

            int tMaxX = 0;
            int tMaxY = 0;
            Util.getScreenPos(BattleSequenceManagerBase.Get().GetCameraProjectionMatrix(), BattleSequenceManagerBase.Get().GetCameraViewMatrix(),
                new Vector3(tmax.x, tmax.y, tmax.z),
                out tMaxX, out tMaxY, Graphics.ScreenWidth, Graphics.ScreenHeight);

            Microsoft.Xna.Framework.Vector3 tMax = new Microsoft.Xna.Framework.Vector3(tMaxX, tMaxY, 0);

            //範囲判定
            if (tMin.X < inPos.x && inPos.x < tMax.X)
            {
                // The y test expects the projected upper corner to have the smaller screen y. Both
                // tests are strict, so a point exactly on an edge does not hit.
                if (tMax.Y < inPos.y && inPos.y < tMin.Y)
                {
                    //表示位置はOK

                    return true;
                }
            }

            return false;
        }

        public void setDrawHidden(bool flg)
        {
            plane.setDrawHidden(flg);
        }

        public void setOverrideColor(SharpBrimeTix.Color c)
        {
            plane.setOverrideColor(c.r, c.g, c.b, c.a);
        }

        public void setOpacityMultiplier(float v)
        {
            plane.setOpacityMultiplier(v);
        }

        /// <summary>
        /// Returns the wrapped plane itself, so callers can reach its members that this class does
        /// not forward.
        /// </summary>
        public SharpBrimeTix.BillboardChar getBillboardChar()
        {
            return plane;
        }

        public int getDivY()
        {
            return plane.getDivY();
        }

    };
}
