/*
 * Schedules one sound effect to start after a delay. CreateInstance loads the catalog resource
 * through Audio and registers the object in the shared sSoundObjects list, Update is then called
 * each frame to advance time and start playback, and Dispose stops, unloads and unregisters it.
 * The static sMute flag sends sounds that become due into the Mute state instead of playing them,
 * and the list is guarded by locking on itself.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Mellero.Common;
using Mellero.Common.Resource;

namespace Mellero.Engine
{
    public class SoundObject
    {
        /// <summary>
        /// ミュート状態であるかどうか
        ///
        /// 設定周りがうまく作れなかったので、
        /// マスターボリュームが0からそうでなくてなった場合に、
        /// 再生待ちのものが鳴らないようにするための変数
        /// </summary>
        public static bool sMute;

        enum Status
        {
            Wait,
            Playing,
            Mute,//マスターボリュームが0から非0になったが再生終了前で音を鳴らすタイミングではない
            Pause
        }

        /// <summary>
        /// Audio handle; -1 until the constructor loads the sound.
        /// </summary>
        private int soundId = -1;

        /// <summary>
        /// 終了したかどうかは外部から Audio.IsPlaying(soundId) で確認してください
        /// </summary>
        private SoundObject(SoundResource inSound, float inSoundTiming, bool inIs3D)
        {
            soundId = Audio.LoadSound(inSound, inIs3D);
            soundTiming = inSoundTiming;
            is3D = inIs3D;
        }

        /// <summary>
        /// 終了したかどうかは外部から Audio.IsPlaying(soundId) で確認してください
        /// </summary>
        public static SoundObject CreateInstance(Catalog inCatalog, Guid inSeId, float inSoundTiming, bool inIs3D = false)
        {
            var se = inCatalog.getItemFromGuid(inSeId, false) as SoundResource;
            // Null when the Guid is missing or is not a SoundResource; no Audio handle is created
            // in that case.
            if (se == null)
                return null;
            var obj = new SoundObject(se, inSoundTiming, inIs3D);
            lock (sSoundObjects)
            {
                sSoundObjects.Add(obj);
            }
            return obj;
        }

        public void Dispose()
        {
            // Only a started sound is stopped, but the handle is unloaded in every state.
            if ((status == Status.Playing) || (status == Status.Pause))
                Audio.StopSound(soundId);
            Audio.UnloadSound(soundId);
            lock (sSoundObjects)
            {
                sSoundObjects.Remove(this);
            }
        }

        Status status;
        float soundTiming;
        float elapsedTime;
        bool is3D;
        public static List<SoundObject> sSoundObjects = new List<SoundObject>();

        public void Update(float inElapsed, float inX = 0, float inY = 0, float inZ = 0)
        {
            if (inElapsed == 0f)
                return;//一時停止用ifブロック

            switch (status)
            {
                case Status.Wait:
                    // elapsedTime is compared before this frame's time is added, so with
                    // soundTiming 0.5 and steps of 0.2 the sound starts on the fourth call, when
                    // the total is 0.6.
                    if (elapsedTime >= soundTiming)
                    {
                        // No method here leaves Mute, so a sound sent there stays silent.
                        if (sMute)
                            status = Status.Mute;
                        else
                        {
                            Audio.SetSePosition(soundId, inX, inY, inZ);
                            Audio.PlaySound(soundId, 0f, 1f, 1f, Audio.SoundType.Arnis);
                            status = Status.Playing;
                        }
                    }
                    break;
                case Status.Playing:
                    // Only 3D sounds follow the emitter position after starting.
                    if (is3D)
                        Audio.SetSePosition(soundId, inX, inY, inZ);
                    break;
            }
            elapsedTime += inElapsed;
        }

        public void Pause()
        {
            if (status == Status.Playing)
            {
                Audio.PauseSound(soundId);
                status = Status.Pause;
            }
        }

        public void Resume()
        {
            if (status == Status.Pause)
            {
                Audio.ResumeSound(soundId);
                status = Status.Playing;
            }
        }

        public static void ChangeMasterVolume()
        {
            SoundObject[] s;
            lock (sSoundObjects)
            {
                // Copying under the lock lets the volume calls run without holding it.
                s = sSoundObjects.ToArray();
            }
            foreach (var se in s)
            {
                Audio.SetSEVolume(se.soundId, 1.0f);
            }
        }

        public static void ClearSoundObjects()
        {
            lock (sSoundObjects)
            {
                // Only empties the list; the handles are not stopped or unloaded here.
                sSoundObjects.Clear();
            }
        }
    }
}
