/*
 * A catalog item holding render values: background type, sky model, its scale and a deferred flag.
 */
using System;

namespace Mellero.Common.Rom
{
    public class RenderSettings : RomItem
    {
        public Map.BgType bgType;
        public Guid skyModel;
        public float skyModelScale = 1;
        public Guid Reflection;
        public Guid lut;
        public bool useDeferred;
    }
}
