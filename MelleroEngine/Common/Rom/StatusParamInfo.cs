using System;
using Microsoft.Xna.Framework;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// One status of the game (hit points, attack, ...). Key is its short name ("mhp", "atk");
    /// a consumption status is one that is spent and healed, shown in those colours.
    /// </summary>
    public class StatusParamInfo
    {
        public Guid guId = Guid.NewGuid();
        public string Key;
        public string Name = "";
        public bool Consumption;
        public string ConsumptionName = "";
        public Color ConsumptionDamageColor;
        public Color ConsumptionHealColor;

        // The place of the status in the game's status list.
        public int Index => Catalog.sInstance?.getGameSettings()?.CastStatusParamInfoList.IndexOf(this) ?? -1;
    }
}
