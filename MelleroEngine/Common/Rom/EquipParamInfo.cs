using System;
using Mellero.Common.Resource;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// One equipment slot of the game; JointBoneName is the bone the equipped model hangs on.
    /// </summary>
    public class EquipParamInfo
    {
        public enum EquipType
        {
            Weapon,
            Shield,
        }

        public Guid guId = Guid.NewGuid();
        public string Name = "";
        public Icon.Ref Icon = new Icon.Ref();
        public EquipType Type;
        public string JointBoneName = "";
    }
}
