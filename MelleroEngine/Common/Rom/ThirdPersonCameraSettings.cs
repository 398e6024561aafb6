using Microsoft.Xna.Framework;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// A camera that follows the player: angle is pitch, yaw and roll in degrees, offset moves the
    /// point looked at.
    /// </summary>
    public class ThirdPersonCameraSettings
    {
        public Vector3 angle;
        public Vector3 offset;
        public float distance;
        public float eyeHeight;
        public float fov;
        public float nearClip;

        public static ThirdPersonCameraSettings getDefaultForFps()
        {
            return new ThirdPersonCameraSettings { distance = 0.1f };
        }
    }
}
