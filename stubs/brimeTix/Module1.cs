// Renderer stand-in: the native brimeTix entry points. Draws nothing; with no native objects every pointer stays null.
using System.Runtime.InteropServices;

namespace SharpBrimeTix
{
    internal static unsafe class Module1
    {
        static bool sCommonDrawOutlineEnable;
        static float sCommonOutlineWidth;
        static readonly GCHandle sCullType = GCHandle.Alloc(new CULLTYPE[1], GCHandleType.Pinned);

        public static void* brimeTix_GeometryInstance_malloc_v() => null;
        public static brimeTix.GeometryInstance* brimeTix_GeometryInstance_ctor_p_brimeTix_GeomCluster_brimeTix_Material(brimeTix.GeometryInstance* p, brimeTix.geomInfo* mesh, int submesh, void* lights, brimeTix.MaterialInstance* mtl) => p;
        public static void brimeTix_GeometryInstance_boundaryInvalidate_v(brimeTix.GeometryInstance* p) { }
        public static void brimeTix_GeometryInstance_dtor_v(brimeTix.GeometryInstance* p) { }
        public static void brimeTix_ModelInstance_dtor_v(brimeTix.ModelInstance* p) { }
        public static void ParticleInstance_dtor_v(brimeTix.ParticleInstance* p) { }
        public static void brimeTix_SpriteBatch_dtor_v(brimeTix.SpriteBatch* p) { }

        public static void* zalvabexGraphicsGetGraphicsSystem_p_v() => null;
        public static brimeTix.GameViewDrawCommandBuffer* zalvabexGraphicsGetBeginDrawCommandBuffer_p_zalvabexGraphics_GraphicsSystem_b(void* system) => null;
        public static void brimeTix_GameViewDrawCommandBuffer_bindFramebuffer_v_p_brimeTix_Framebuffer(brimeTix.GameViewDrawCommandBuffer* p, brimeTix.Framebuffer* fb) { }
        public static void brimeTix_GameViewDrawCommandBuffer_unbindFramebuffer_v(brimeTix.GameViewDrawCommandBuffer* p) { }
        public static void brimeTix_GameViewDrawCommandBuffer_drawCommand_viewPort_v_p_brimeTix_GameViewDrawCommandBuffer_t_u_t_u_t_u_t(brimeTix.GameViewDrawCommandBuffer* p, ushort x, ushort y, ushort w, ushort h) { }
        public static void brimeTix_GameViewDrawCommandBuffer_drawCommand_screen_v_p_brimeTix_GameViewDrawCommandBuffer_p_brimeTix_Material_e(brimeTix.GameViewDrawCommandBuffer* p, brimeTix.Material* mtl, brimeTix.ShaderPass pass) { }
        public static void brimeTix_GameViewDrawCommandBuffer_framebuffer_p_brimeTix_GameViewDrawCommandBuffer_p_brimeTix_Texture_i_i_i_i(brimeTix.GameViewDrawCommandBuffer* p, brimeTix.Texture* tex, int x, int y, int w, int h) { }

        public static void brimeTix_Material_dtor_v(brimeTix.Material* p) { }
        public static float brimeTix_Material_getUScrollSpeed_f_p_brimeTix_Material(brimeTix.Material* p) => 0.0f;
        public static float brimeTix_Material_getVScrollSpeed_f_p_brimeTix_Material(brimeTix.Material* p) => 0.0f;
        public static void brimeTix_Material_setUScrollSpeed_v_p_brimeTix_Material_f(brimeTix.Material* p, float v) { }
        public static void brimeTix_Material_setVScrollSpeed_v_p_brimeTix_Material_f(brimeTix.Material* p, float v) { }
        public static uint brimeTix_Material_getUDiv_u_p_brimeTix_Material(brimeTix.Material* p) => 1;
        public static uint brimeTix_Material_getVDiv_u_p_brimeTix_Material(brimeTix.Material* p) => 1;
        public static void brimeTix_Material_setUDiv_v_p_brimeTix_Material_u(brimeTix.Material* p, uint v) { }
        public static void brimeTix_Material_setVDiv_v_p_brimeTix_Material_u(brimeTix.Material* p, uint v) { }
        public static float brimeTix_Material_getUVStepInterval_f_p_brimeTix_Material(brimeTix.Material* p) => 1.0f;
        public static void brimeTix_Material_setUVStepInterval_v_p_brimeTix_Material_f(brimeTix.Material* p, float v) { }
        public static bool brimeTix_Material_getUVStepUseModelUVOrigin_b_p_brimeTix_Material(brimeTix.Material* p) => false;
        public static void brimeTix_Material_setUVStepUseModelUVOrigin_v_p_brimeTix_Material_b(brimeTix.Material* p, bool v) { }
        public static uint brimeTix_Material_getUVStepFrameCount_u_p_brimeTix_Material(brimeTix.Material* p) => 1;
        public static void brimeTix_Material_setUVStepFrameCount_v_p_brimeTix_Material_u(brimeTix.Material* p, uint v) { }
        public static void brimeTix_Material_enableUScrollAnim_v_p_brimeTix_Material_b(brimeTix.Material* p, bool flg) { }
        public static void brimeTix_Material_enableVScrollAnim_v_p_brimeTix_Material_b(brimeTix.Material* p, bool flg) { }
        public static void brimeTix_Material_enableUVStepAnim_v_p_brimeTix_Material_b(brimeTix.Material* p, bool flg) { }
        public static bool brimeTix_Material_isEnableUScrollAnim_b_p_brimeTix_Material(brimeTix.Material* p) => false;
        public static bool brimeTix_Material_isEnableVScrollAnim_b_p_brimeTix_Material(brimeTix.Material* p) => false;
        public static bool brimeTix_Material_isEnableUVStepAnim_b_p_brimeTix_Material(brimeTix.Material* p) => false;
        public static void brimeTix_Material_enableEmissiveBlink_v_p_brimeTix_Material_b(brimeTix.Material* p, bool flg) { }
        public static bool brimeTix_Material_isEnableEmissiveBlink_b_p_brimeTix_Material(brimeTix.Material* p) => false;
        public static void brimeTix_Material_setEmissiveBlinkSpeed_v_p_brimeTix_Material_f(brimeTix.Material* p, float v) { }
        public static float brimeTix_Material_getEmissiveBlinkSpeed_f_p_brimeTix_Material(brimeTix.Material* p) => 1.0f;
        public static void brimeTix_Material_enableEmissiveLinkBuildingLight_v_p_brimeTix_Material_b(brimeTix.Material* p, bool flg) { }
        public static bool brimeTix_Material_isEmissiveLinkBuildingLight_b_p_brimeTix_Material(brimeTix.Material* p) => false;
        public static void brimeTix_Material_setCastShadow_v_p_brimeTix_Material_b(brimeTix.Material* p, bool flg) { }
        public static bool brimeTix_Material_getCastShadow_b_p_brimeTix_Material(brimeTix.Material* p) => false;
        public static bool brimeTix_Material_isEnableSetCastShadow_b_p_brimeTix_Material(brimeTix.Material* p) => false;
        public static brimeTix.BASEDRAWPASSTYPE brimeTix_Material_getBaseDrawPass_e_p_brimeTix_Material(brimeTix.Material* p) => default;
        public static int brimeTix_Material_getSortIndex_i_p_brimeTix_Material(brimeTix.Material* p) => 0;
        public static void brimeTix_Material_setSortIndex_v_p_brimeTix_Material_i(brimeTix.Material* p, int v) { }
        public static CULLTYPE* brimeTix_Material_getCullType_e_p_brimeTix_Material(brimeTix.Material* p) => (CULLTYPE*)sCullType.AddrOfPinnedObject();
        public static void brimeTix_Material_setDrawOutlineEnable_v_p_brimeTix_Material_b(brimeTix.Material* p, bool flg) { }
        public static bool brimeTix_Material_getDrawOutlineEnable_b_p_brimeTix_Material(brimeTix.Material* p) => false;
        public static void brimeTix_Material_setOutlineWidth_v_p_brimeTix_Material_f(brimeTix.Material* p, float w) { }
        public static float brimeTix_Material_getOutlineWidth_f_p_brimeTix_Material(brimeTix.Material* p) => 0.0f;
        public static void brimeTix_Material_setOverrideOutlineSetting_v_p_brimeTix_Material_b(brimeTix.Material* p, bool flg) { }
        public static bool brimeTix_Material_getOverrideOutlineSetting_b_p_brimeTix_Material(brimeTix.Material* p) => false;
        public static void brimeTix_Material_setDistanceFadeEnable_v_p_brimeTix_Material_b(brimeTix.Material* p, bool flg) { }
        public static bool brimeTix_Material_getDistanceFadeEnable_b_p_brimeTix_Material(brimeTix.Material* p) => false;
        public static void brimeTix_Material_setReceiveDecal_v_p_brimeTix_Material_b(brimeTix.Material* p, bool flg) { }
        public static bool brimeTix_Material_getReceiveDecal_b_p_brimeTix_Material(brimeTix.Material* p) => false;
        public static bool brimeTix_Material_getCommonDrawOutlineEnable_b_v() => sCommonDrawOutlineEnable;
        public static void brimeTix_Material_setCommonDrawOutlineEnable_v_b(bool flg) { sCommonDrawOutlineEnable = flg; }
        public static float brimeTix_Material_getCommonOutlineWidth_f_v() => sCommonOutlineWidth;
        public static void brimeTix_Material_setCommonOutlineWidth_v_f(float w) { sCommonOutlineWidth = w; }
    }
}
