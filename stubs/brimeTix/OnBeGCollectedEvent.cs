// Renderer stand-in: native allocation and model-data entry points. Allocates nothing, so wrappers keep null pointers.
namespace SharpBrimeTix
{
    internal static unsafe class OnBeGCollectedEvent
    {
        public static void* EngineGetFunc(int size) => null;
        public static void EngineFreeFunc(void* p) { }
        public static brimeTix.MaterialInstance* ConstructMaterialInstance(brimeTix.MaterialInstance* p, brimeTix.Material* mtl) => p;
        public static void GfxObjectReleaseForTool(brimeTix.GfxObject* p) { }
        public static void LynxDispatchTaskDone() { }
        public static bool ModelDataEvalMaterialCount(brimeTix.ModelData* p) => true;
        public static void ModelDataValidateVertexDesc(brimeTix.ModelData* p) { }
        public static void ModelDataClearMaterialGUID(brimeTix.ModelData* p) { }
        public static void ModelDataSetSkinnedBoundSphereRadiusScale(brimeTix.ModelData* p, float v) { }
        public static float ModelDataGetSkinnedBoundSphereRadiusScale(brimeTix.ModelData* p) => 1.0f;
        public static int ModelDataVrmGetTextureNum(brimeTix.ModelData* p) => 0;
    }
}
