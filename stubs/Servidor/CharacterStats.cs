// Part of the game server's stand-in: a character's health, mana and experience, in memory; given
// the start values of the "Health" settings when it first enters the world.
namespace Renredor.Servidor
{
    public sealed partial class CharacterRecord
    {
        public int Health, MaxHealth, Mana, MaxMana;
        public int Experience, TotalExperience, Level, NextLevel;
        public bool StatsSet;
    }
}
