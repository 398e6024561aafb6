using System;
using System.Collections.Generic;

namespace Mellero.Common.Resource
{
    /// <summary>
    /// A 2D sprite animation: a timeline of key frames, each placing its nodes (image cells).
    /// </summary>
    public class NSprite : ResourceItem
    {
        // Unnamed 0 is no interpolation.
        public enum InterpolateType { Linear = 1 }
        public enum OrigPos { Character, Foot, Head }

        public class PosDef
        {
            public int x, y, z;
        }

        public class ScaleDef
        {
            public float x = 100, y = 100;
        }

        public class RotateDef
        {
            public float angle;
        }

        public class ColorDef
        {
            public byte r = 255, g = 255, b = 255, a = 255;

            public Microsoft.Xna.Framework.Color GetColor()
            {
                return new Microsoft.Xna.Framework.Color(r, g, b, a);
            }
        }

        public class CellDef
        {
            public int graphicIndex;
            public int srcX, srcY;
        }

        public class NodeDef
        {
            public int index;
            public CellDef cell;
            public PosDef pos;
            public ScaleDef scale;
            public RotateDef rotate;
            public ColorDef color;
        }

        // What a node index draws: a picture or a sheet (a face) that others follow.
        public class LayerSettings
        {
            public enum LayerType { Image, Sheet }
            public LayerType type;
        }

        public class KeyFrame
        {
            public int timing;
            public List<NodeDef> nodes = new List<NodeDef>();
        }

        public Guid srcGuid;
        public string ShaderName = "";
        // A map sprite whose motion repeats starts again when it ends.
        public SliceAnimationSet.Item.AnimationType AnimationType;
        public OrigPos origPos;
        public List<KeyFrame> timeline = new List<KeyFrame>();

        public List<LayerSettings> layers = new List<LayerSettings>();

        public NSprite() { }

        // The sprite made from an effect of an old ROM version.
        public NSprite(Mellero.Engine.DataConverter.Effect effect)
        {
            srcGuid = effect.guId;
            timeline = effect.timeline;
        }

        // A node index with no settings is an image.
        public LayerSettings getLayerInfo(int index)
        {
            return index >= 0 && index < layers.Count ? layers[index] : new LayerSettings();
        }
    }

    public class NSpriteSet : ResourceItem
    {
        public class Motion
        {
            public string name = "";
            public ResourceRef<NSprite> sprite = new ResourceRef<NSprite>();
        }

        public List<Motion> motions = new List<Motion>();
    }
}
