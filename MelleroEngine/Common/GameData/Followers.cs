using System;
using System.Collections.Generic;
using Mellero.Common.Rom;

namespace Mellero.Common.GameData
{
    // The characters walking behind the player: party members or plain graphics.
    public class Followers
    {
        public class Entry
        {
            public enum FollowerType { PARTY, GRAPHIC, GRAPHIC_ALWAYS_FRONT }

            public FollowerType type;
            public int partyIndex;
            public Guid graphic;
            public int order;
        }

        public bool visible;
        public List<Entry> list = new List<Entry>();
    }

    // Where and how the play goes on when a game starts or a slot is loaded.
    public class StartSettings
    {
        public Guid map;
        // The hero's place on map and the direction it faces.
        public Microsoft.Xna.Framework.Vector3 pos;
        public int dir;
        public Followers followers = new Followers();
        public GameSettings.ControlMode controlMode;
        public bool fixDirectionPlayer;
        public float stepSoundVolume = 1;
        public float stepSoundTempo = 1;
    }
}
