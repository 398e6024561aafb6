// Video stand-in: the webm decoder. It decodes nothing: a stream it is given has ended at once,
// with no frame (size 0) and an empty texture.
namespace Sharplibsimplewebm
{
    public class SharpTest : System.IDisposable
    {
        public SharpBrimeTix.Texture tex { get; } = new SharpBrimeTix.Texture();
        public int movieWidth => 0;
        public int movieHeight => 0;
        public bool movieHasAlpha => false;
        public bool movieIsRgb => false;

        public void Play(System.IO.Stream stream)
        {
        }

        public bool IsEndPlaying() => true;

        // Reports whether decoding went on; it never does.
        public bool UpdateImpl() => false;

        public void Update(float elapsedTime)
        {
        }

        public int GetColorRange() => 0;

        public void SetAudioVolume(float volume)
        {
        }

        public void SetAudioPosition(float x, float y, float z)
        {
        }

        public void SetSoundSettings(int channels, int surroundMode, int rollOffType, float minimumDistance, float maximumDistance)
        {
        }

        public void Dispose()
        {
        }
    }
}
