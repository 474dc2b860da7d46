// Part of the game server stand-in's settings (the real server can't be had here): its NPCs.
using System.Collections.Generic;

namespace Renredor.Servidor
{
    public sealed partial class Settings
    {
        public List<NpcSettings> Npcs { get; set; } = new List<NpcSettings>();
    }

    public sealed class NpcSettings
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Gender { get; set; }
        public int Health { get; set; } = 100;
        /// <summary>0: the same as Health.</summary>
        public int MaxHealth { get; set; }
        /// <summary>Where it stands; Y null: on the ground of that column.</summary>
        public float X { get; set; }
        public float? Y { get; set; }
        public float Z { get; set; }
        /// <summary>Seconds after the server starts before it appears.</summary>
        public float Delay { get; set; }
        /// <summary>Points it walks to in turn, then back to where it stood, round and round; one point: back and forth.</summary>
        public List<NpcPoint> Walk { get; set; } = new List<NpcPoint>();
        public float Speed { get; set; } = 1.5f;
        /// <summary>Seconds it stands at each point.</summary>
        public float Pause { get; set; } = 2f;
    }

    public sealed class NpcPoint
    {
        public float X { get; set; }
        public float? Y { get; set; }
        public float Z { get; set; }
    }
}
