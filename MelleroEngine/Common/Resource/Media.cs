/*
 * Catalog item types for media: sounds, fonts, face portraits, movies, Live2D models, character
 * sheets, particle effects and models. Each is a ResourceItem with a path and source, and most add
 * only display or playback settings as plain fields. Particle builds a renderer instance from its
 * path for a given view, and Model holds loaded model data that onCatalogCleanup releases.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Mellero.Common.Resource
{
    public class SoundResource : ResourceItem
    {
    }

    public class Font : ResourceItem
    {
        // Unnamed 0 is a font of the system.
        public enum FontType { PATH = 1 }

        public FontType type;
        public string fontFamily = "";
        public bool UseGdi;
    }

    public class Face : ResourceItem
    {
    }

    public class Movie : ResourceItem
    {
        public int volume = 100;
        public bool loop;
        public SliceAnimationSet.BillboardType billboardType;
        public bool useLighting;
        public bool use3DSound;
        public int SurroundMode;
        public int VolumeRollOffType;
        public float MinimumDistance = 1;
        public float MaximumDistance = 100;
    }

    public class Live2D : ResourceItem
    {
        public int _billboardType;
        public float DrawScale = 1;
        public float DrawOffsetX;
        public float DrawOffsetY;
        public int AlphaMode;
    }

    public class Character2DAnimSet : ResourceItem
    {
        public enum DisplayType { _2D }
        public enum DirectionType { _4_Direction, _8_Direction }

        public DirectionType directionType;
    }

    // A character sheet with its extra animation sheets.
    public class Character : Character2DAnimSet
    {
        public DisplayType displayType;
        public List<Character2DAnimSet> subItemList = new List<Character2DAnimSet>();

        public DisplayType getDisplayType()
        {
            return displayType;
        }
    }

    public class Particle : GfxResourceBase
    {
        public float prewarm;
        public bool useEnvEffect;
        public bool UseEmitterControl;

        // An instance of the effect, drawn in the view displayID.
        public SharpBrimeTix.ParticleInstance getParticleInstance(uint displayID)
        {
            // Each call makes a new instance from the item's path; nothing here keeps or reuses
            // it.
            return new SharpBrimeTix.ParticleInstance(path, displayID);
        }
    }

    public class Model : GfxResourceBase
    {
        /// <summary>
        /// Left out of JSON serialization, so loaded model data is never written with the item.
        /// </summary>
        [JsonIgnore]
        public SharpBrimeTix.ModelData m_mdl;

        // Lets go of the loaded model data; it is read again when next used.
        public void onCatalogCleanup()
        {
            // Works when nothing is loaded: the null check skips Dispose and the field simply
            // stays null.
            m_mdl?.Dispose();
            m_mdl = null;
        }
    }
}
