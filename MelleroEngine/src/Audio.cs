/*
 * Keeps a table of loaded sound effects, each in a slot with a reference count, plus one looping
 * BGM, one looping BGS and the master volumes. LoadSound reuses or fills a slot and returns its
 * index as the id. The id-based play, stop, pause, resume, position and volume calls all look the
 * slot up through GetSound and do nothing for a freed or out-of-range id. A slot's stored volume
 * includes the SE master volume, and a 3D sound's live volume is recomputed from it whenever the
 * listener or the sound moves. Each BGM and BGS play creates a new Sound, and these tracks stay
 * outside the slot table.
 */
using System.Collections.Generic;
using Mellero.Common.Resource;
using SharpZalvabexAudio;

namespace Mellero.Engine
{
    /// <summary>
    /// Sound effects by id, one BGM and one BGS at a time, and the master volumes (0 to 1) that
    /// scale them. Loading a resource again with the same 3D flag gives the same id, which is freed
    /// once it has been unloaded as often as loaded.
    /// </summary>
    public static class Audio
    {
        public enum SoundType
        {
            Normal,
            Arnis,
        }

        /// <summary>
        /// Handle for a BGM or BGS track; its Sound is internal, so outside code can hold and swap
        /// tracks but cannot play them directly.
        /// </summary>
        public class SoundDef
        {
            public SoundResource rom;
            internal Sound sound;
        }

        /// <summary>
        /// One table slot: count is the number of loads not yet unloaded, and volume is the play
        /// volume already scaled by the SE master volume, before distance.
        /// </summary>
        class LoadedSound
        {
            public SoundResource rom;
            public Sound sound;
            public int count;
            public float volume = 1;
        }
        /// <summary>
        /// Freed slots are set to null rather than removed, so the ids of other slots stay valid.
        /// </summary>
        static readonly List<LoadedSound> sounds = new List<LoadedSound>();
        static SoundDef bgm, bgs;
        static float masterBgmVolume = 1, masterSeVolume = 1;

        // Where the sounds are heard from; a 3D sound is heard at its volume over its distance
        // from here (the inverse-distance law, full within one unit).
        public static int ListenerUpdateCount;
        static SharpZalvabexMath.Vector3 listener;

        public static void SetListenerPosition(SharpZalvabexMath.Vector3 pos)
        {
            listener = pos;
            ListenerUpdateCount++;
            // Only 3D sounds depend on the listener; their live volume is rebuilt from the stored
            // volume, which replaces any volume set directly on the Sound.
            foreach (var loaded in sounds)
            {
                if (loaded != null && loaded.sound.is3D)
                    loaded.sound.volume = heard(loaded);
            }
        }

        // The volume a loaded sound is heard at: its own, over its distance when it is 3D.
        static float heard(LoadedSound loaded)
        {
            // Distances under one unit count as one, so the factor never exceeds 1; a sound 4
            // units away with volume 0.8 is heard at 0.2.
            return loaded.volume * (loaded.sound.is3D ? 1 / System.Math.Max(1, (loaded.sound.position - listener).length()) : 1);
        }

        public static int LoadSound(SoundResource rom, bool is3D = false)
        {
            if (rom == null)
                return -1;

            // The lookup matches the 3D flag too, so one resource can hold two slots, one 2D and
            // one 3D.
            int id = GetSeId(rom, is3D);
            if (id < 0)
            {
                var loaded = new LoadedSound { rom = rom, sound = new Sound(rom.path, is3D) };
                // The first freed slot is reused before the list grows.
                id = sounds.IndexOf(null);
                if (id < 0)
                {
                    id = sounds.Count;
                    sounds.Add(loaded);
                }
                else
                {
                    sounds[id] = loaded;
                }
            }
            // Every load counts, new or reused, so each LoadSound call needs its own UnloadSound.
            sounds[id].count++;
            return id;
        }

        public static int GetSeId(SoundResource rom, bool is3D)
        {
            return sounds.FindIndex(x => x != null && x.rom == rom && x.sound.is3D == is3D);
        }

        public static void UnloadSound(int id)
        {
            var sound = GetSound(id);
            // The sound stops and its slot is freed only when the last holder unloads it.
            if (sound != null && --sounds[id].count == 0)
            {
                sound.stop();
                sounds[id] = null;
            }
        }

        public static void UnloadSound(SoundResource rom)
        {
            // Takes the first slot for the resource with either 3D flag; when none exists, -1
            // makes UnloadSound do nothing.
            UnloadSound(sounds.FindIndex(x => x != null && x.rom == rom));
        }

        public static void UncacheSound(Sound sound)
        {
            // Frees the slot at once, whatever its count, so ids still held elsewhere now point at
            // a freed slot or, after a later load, at another sound.
            int id = sounds.FindIndex(x => x != null && x.sound == sound);
            if (id >= 0)
            {
                sound.stop();
                sounds[id] = null;
            }
        }

        static Sound GetSound(int id)
        {
            return id >= 0 && id < sounds.Count ? sounds[id]?.sound : null;
        }

        public static void PlaySound(int id, float pan = 0, float volume = 1, float tempo = 1, SoundType type = SoundType.Normal)
        {
            var sound = GetSound(id);
            if (sound == null)
                return;
            // The stored volume keeps the SE master volume of this moment; a later setMasterVolume
            // does not change it.
            sounds[id].volume = volume * masterSeVolume;
            sound.play(heard(sounds[id]), pan, tempo, false);
        }

        public static void StopSound(int id)
        {
            GetSound(id)?.stop();
        }

        public static void PauseSound(int id)
        {
            GetSound(id)?.pause();
        }

        public static void ResumeSound(int id)
        {
            GetSound(id)?.resume();
        }

        public static void SetSePosition(int id, float x, float y, float z)
        {
            var sound = GetSound(id);
            if (sound != null)
            {
                sound.position = new SharpZalvabexMath.Vector3(x, y, z);
                if (sound.is3D)
                    sound.volume = heard(sounds[id]);
            }
        }

        public static void SetSEVolume(int id, float volume)
        {
            var sound = GetSound(id);
            if (sound != null)
            {
                sounds[id].volume = volume * masterSeVolume;
                sound.volume = heard(sounds[id]);
            }
        }

        /// <summary>
        /// Stops the current track if there is one and starts a new looping Sound at the BGM master
        /// volume; rom must not be null, because its path is read.
        /// </summary>
        static SoundDef PlayLoop(SoundDef now, SoundResource rom)
        {
            now?.sound.stop();
            var def = new SoundDef { rom = rom, sound = new Sound(rom.path, false) };
            def.sound.play(masterBgmVolume, 0, 1, true);
            return def;
        }

        public static void PlayBgm(SoundResource rom)
        {
            bgm = PlayLoop(bgm, rom);
        }

        public static void PlayBgs(SoundResource rom)
        {
            bgs = PlayLoop(bgs, rom);
        }

        public static void StopBgm()
        {
            bgm?.sound.stop();
            bgm = null;
        }

        public static void StopBgs()
        {
            bgs?.sound.stop();
            bgs = null;
        }

        /// <summary>
        /// Taking the BGM out pauses it and leaves no BGM, until SwapBgm puts it back.
        /// </summary>
        public static SoundDef GetNowBgm(bool takeOut)
        {
            var now = bgm;
            if (takeOut && now != null)
            {
                now.sound.pause();
                bgm = null;
            }
            return now;
        }

        public static SoundDef GetNowBgs()
        {
            return bgs;
        }

        public static SoundResource GetNowBgsRom()
        {
            return bgs?.rom;
        }

        /// <summary>
        /// Makes def the BGM: a paused one goes on where it was, a stopped one starts again.
        /// </summary>
        public static void SwapBgm(SoundDef def)
        {
            // Swapping in the current track does nothing, so the track is not restarted.
            if (def == bgm)
                return;

            bgm?.sound.stop();
            bgm = def;
            if (def == null)
                return;

            // A track taken out with GetNowBgm(true) is paused, so it resumes at the current
            // master volume; any other track gets play called again.
            if (def.sound.isPaused)
            {
                def.sound.volume = masterBgmVolume;
                def.sound.resume();
            }
            else
            {
                def.sound.play(masterBgmVolume, 0, 1, true);
            }
        }

        public static void setMasterVolume(float bgmVolume, float seVolume)
        {
            masterBgmVolume = bgmVolume;
            masterSeVolume = seVolume;
            // Only the BGM and BGS live volumes change here, and both take bgmVolume; loaded
            // effects keep the volume they were last played or set with.
            foreach (var def in new[] { bgm, bgs })
            {
                if (def != null)
                    def.sound.volume = bgmVolume;
            }
        }

        public static float getMasterBgmVolume()
        {
            return masterBgmVolume;
        }

        public static float getMasterSeVolume()
        {
            return masterSeVolume;
        }
    }
}
