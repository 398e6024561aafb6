using System;
using System.Collections.Generic;
using Mellero.Common.Resource;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// An element of attacks. As a defense it lists how much each attribute affects its holder.
    /// </summary>
    public class Attribute : RomItem
    {
        public class Affinity
        {
            public Guid attribute;
            public int value;
        }

        // The attributes every game starts with, in glossary order.
        public static readonly Guid[] predefinedAttributes =
        {
            new Guid("2E1C4F7A-0B3D-4A16-8C55-9F0E6D1A2B01"),
            new Guid("2E1C4F7A-0B3D-4A16-8C55-9F0E6D1A2B02"),
            new Guid("2E1C4F7A-0B3D-4A16-8C55-9F0E6D1A2B03"),
            new Guid("2E1C4F7A-0B3D-4A16-8C55-9F0E6D1A2B04"),
            new Guid("2E1C4F7A-0B3D-4A16-8C55-9F0E6D1A2B05"),
            new Guid("2E1C4F7A-0B3D-4A16-8C55-9F0E6D1A2B06"),
        };

        public Icon.Ref icon = new Icon.Ref();
        public Guid model;
        public bool castOnly;
        public List<Affinity> affinityList = new List<Affinity>();
    }
}
