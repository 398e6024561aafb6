using System;
using System.Collections.Generic;
using Mellero.Common.Resource;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// A class a cast can take: it levels on its own experience and adds StatusParam at its level.
    /// </summary>
    public class Job : RomItem
    {
        public Icon.Ref icon = new Icon.Ref();
        public int level = 1;
        public int maxLevel = 99;
        public int exp;
        public int levelGrowthRate;
        public List<int> levelUpExpList = new List<int>();
        public StatusParamTable StatusParam = new StatusParamTable();
        public int Dexterity;
        public int Recovery;
        public int PoisonDamageReductionPercent;

        public List<int> LevelUpExpList => levelUpExpList;

        public void InitializeStatusParam(GameSettings gs)
        {
            StatusParam.Initialize(gs);
        }
    }
}
