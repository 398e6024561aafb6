// VR stand-in: there is no headset, so VR is never ready.
using SharpZalvabexMath;

namespace SharpZalvabexVr
{
    public enum EyeType
    {
        LEFT,
        RIGHT,
    }

    public static class Func
    {
        public static bool IsReady() => false;

        public static Matrix4 GetProjectionMatrix(EyeType eye) => Matrix4.identity();

        public static float GetHmdRotateY() => 0;
    }
}
