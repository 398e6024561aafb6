// Audio device stand-in: the SharpZalvabexAudio sound. Plays nothing; keeps whether it plays, is
// paused or loops, and its volume, pan, tempo and position, and the sounds now playing.
namespace SharpZalvabexAudio
{
    public class Sound
    {
        public readonly string path;
        public readonly bool is3D;
        public bool isPlaying, isPaused, loop;
        public float volume = 1, pan, tempo = 1;
        public SharpZalvabexMath.Vector3 position;
        public static readonly System.Collections.Generic.List<Sound> sPlaying = new System.Collections.Generic.List<Sound>();

        public Sound(string path, bool is3D)
        {
            this.path = path;
            this.is3D = is3D;
        }

        public void play(float volume, float pan, float tempo, bool loop)
        {
            this.volume = volume;
            this.pan = pan;
            this.tempo = tempo;
            this.loop = loop;
            isPlaying = true;
            isPaused = false;
            if (!sPlaying.Contains(this))
                sPlaying.Add(this);
        }

        public void stop()
        {
            isPlaying = isPaused = false;
            sPlaying.Remove(this);
        }

        public void pause()
        {
            isPaused = isPlaying;
        }

        public void resume()
        {
            isPaused = false;
        }
    }
}
