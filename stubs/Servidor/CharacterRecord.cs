// Part of the game server's stand-in: what the server keeps of one character, in memory. Each
// part of the server adds the fields it owns in a partial of its own.
namespace Renredor.Servidor
{
    public sealed partial class CharacterRecord
    {
        public string Id;
        public string AccountId;
        public string Name;
        public string Gender;
        public byte SkinColor, HairColor, HairColor2, EyeColor;
        /// <summary>Where the character stands in the world (cells are one unit); set when it first enters.</summary>
        public float X, Y, Z;
        public bool Placed;
    }
}
