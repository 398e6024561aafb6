/*
 * Holds a map's sky models and keeps them following the camera. LoadSkyModelImpl appends a model
 * instance when the render settings choose a model background. SetTransition loads a new sky after
 * the current one and records where the new models begin. SetTransitionProcess fades the older
 * models by delta and drops them once delta reaches 1. Draw sets the scene's projection, using a
 * per-eye projection when Func is ready, writes each model's local matrix, then restores the
 * previous projection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpBrimeTix;
using SharpZalvabexMath;
using SharpZalvabexVr;
using Mellero.Common;
using Mellero.Common.Resource;
using MapData = Mellero.Common.Rom.MapData;

namespace Mellero.Engine
{
    public class SkyDrawer
    {
        private Matrix4 proj;

        private uint displayId;
        private Microsoft.Xna.Framework.Vector3 scale = new Microsoft.Xna.Framework.Vector3(1, 1, 1);

        private List<ModelInstance> skyModelList = new List<ModelInstance>();
        /// <summary>
        /// A value of -1 means no transition. Otherwise it is the index of the first model loaded
        /// by SetTransition, and every earlier entry belongs to the outgoing sky.
        /// </summary>
        private int transitionSkyModelIndex = -1;

        public SkyDrawer(MapData owner)
        {
            displayId = owner.displayID;
            Common.Rom.RenderSettings rs = owner.renderSettings;
            LoadSkyModelImpl(rs);
            setScale(rs.skyModelScale);
        }

        private void LoadSkyModelImpl(Common.Rom.RenderSettings rs)
        {
            Common.Resource.Model skyModel = null;
            Catalog catalog = Catalog.sInstance;

            // 空のモデルを読み込む。
            GfxResourceBase Item = null;
            // Only a MODEL background loads anything; other background types leave the list
            // unchanged.
            if (rs.bgType == Common.Rom.Map.BgType.MODEL)
            {
                Item = catalog.getItemFromGuid(rs.skyModel) as GfxResourceBase;
            }
            if (Item != null && !Item.IsError())
            {
                skyModel = Item.gfxResourceId.getResource() as Common.Resource.Model;
                if (skyModel != null)
                {
                    ModelInstance model = new SharpBrimeTix.ModelInstance(skyModel.m_mdl);
                    if (model != null)
                    {
                        Item.LODSet.ApplyLODThreshold(model, skyModel.m_mdl);
                        model.setDisplayID(displayId);
                        skyModelList.Add(model);

                        // モーションを差し替え
                        MapData.CombineMotionResource(model, Item);
                    }
                }
            }

            // Iterates over a copy so that removing null entries does not disturb the enumeration
            // of the list itself.
            foreach (ModelInstance model in skyModelList.ToArray())
            {
                if (model == null)
                {
                    skyModelList.Remove(model);
                }
            }
        }


        public void Reset()
        {
            this.skyModelList.ForEach(x => x.Dispose());
            this.skyModelList.Clear();
        }

        internal void Draw(Render scn, Vector3 offset)
        {
            // Zeroing y makes the sky follow the camera horizontally while staying at a fixed
            // height.
            offset.y = 0;

            Matrix4 view, _;
            view = new Matrix4();
            _ = new Matrix4();
            Matrix4 proj = this.proj;

            // The first matrix is filled with the scene's current projection and is passed back at
            // the end, so the scene's projection is restored after the sky matrices are set.
            scn.getViewMatrix(ref _, ref view);
            // When Func reports ready, the left and right render scenes get their own eye's
            // projection. Otherwise the projection given to setProj is used.
            if (Func.IsReady())
            {
                if (Render.isSameScene(scn, Render.getRenderL()))
                {
                    proj = Func.GetProjectionMatrix(EyeType.LEFT);
                }
                else if (Render.isSameScene(scn, Render.getRenderR()))
                {
                    proj = Func.GetProjectionMatrix(EyeType.RIGHT);
                }
            }
            scn.setViewMatrix(proj, view);

            Matrix4 localMatrix = Matrix4.translate(offset.x, offset.y, offset.z) *
                            Matrix4.scale(scale.X, scale.Y, scale.Z);

            for (int i = 0; i < skyModelList.Count; ++i)
            {
                // From the incoming index onward, models are scaled by 1.001, so a scale of 100
                // becomes 100.1. This puts the new sky just outside the outgoing one instead of at
                // the same depth.
                if (i == transitionSkyModelIndex)
                {
                    // チラつき防止
                    float epsilon = 1.001f;
                    localMatrix = Matrix4.translate(offset.x, offset.y, offset.z) *
                            Matrix4.scale(scale.X * epsilon, scale.Y * epsilon, scale.Z * epsilon);
                }

                skyModelList[i].getPhysicsObject().setLocalMatrix(localMatrix);
            }

            scn.setViewMatrix(_, view);
        }

        public void setProj(Matrix4 matrix4)
        {
            this.proj = matrix4;
        }

        public void setScale(Vector3 s)
        {
            scale.X = s.x; scale.Y = s.y; scale.Z = s.z;
        }

        public void setScale(float s)
        {
            scale.X = scale.Y = scale.Z = s;
        }

        public void SetTransition(Common.Rom.RenderSettings rs)
        {
            // The count is taken before loading. With one existing model, the index becomes 1 and
            // the new model lands at position 1.
            transitionSkyModelIndex = skyModelList.Count;
            LoadSkyModelImpl(rs);
        }

        public void SetTransitionProcess(float delta)
        {
            // The guard also catches a transition whose settings loaded no model, because the
            // index then equals Count.
            if (transitionSkyModelIndex < 0 || transitionSkyModelIndex >= skyModelList.Count)
            {
                return;
            }

            foreach (var model in skyModelList.Take(transitionSkyModelIndex))
            {
                // At a delta of 0.25, the outgoing models draw at an opacity multiplier of 0.75.
                model.setOpacityMultiplier(1 - delta);
            }

            if (delta >= 1)
            {
                RemoveTransitionSource();
            }
        }

        private void RemoveTransitionSource()
        {
            if (transitionSkyModelIndex < 0 || transitionSkyModelIndex >= skyModelList.Count)
            {
                return;
            }

            for (int i = 0; i < transitionSkyModelIndex; i++)
            {
                skyModelList[i].Dispose();
            }
            // Removing the outgoing entries shifts the incoming models down to index 0, which is
            // why the index is then reset to -1.
            skyModelList.RemoveRange(0, transitionSkyModelIndex);
            transitionSkyModelIndex = -1;
        }

        public void SetDisplayID(uint displayID)
        {
            // The stored ID is applied to models loaded later, and the loop updates the models
            // already in the list.
            this.displayId = displayID;
            foreach (var model in skyModelList)
            {
                model.setDisplayID(displayID);
            }
        }
    }
}
