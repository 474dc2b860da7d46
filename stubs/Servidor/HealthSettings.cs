// Part of the game server stand-in's settings (the real server can't be had here): the health, mana
// and experience a character starts with.
namespace Renredor.Servidor
{
    public sealed partial class Settings
    {
        public HealthSettings Health { get; set; } = new HealthSettings();
    }

    public sealed class HealthSettings
    {
        public int Health { get; set; } = 100;
        public int MaxHealth { get; set; } = 100;
        public int Mana { get; set; } = 50;
        public int MaxMana { get; set; } = 50;
        public int Experience { get; set; }
        public int TotalExperience { get; set; }
        public int Level { get; set; } = 1;
        /// <summary>The experience the next level needs.</summary>
        public int NextLevel { get; set; } = 100;
    }
}
