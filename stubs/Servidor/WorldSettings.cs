// Part of the game server stand-in's settings (the real server can't be had here): the island it makes at start.
namespace Renredor.Servidor
{
    public sealed partial class Settings
    {
        public WorldSettings World { get; set; } = new WorldSettings();
    }

    /// <summary>GeneradorDeMundo's parameters, in cells; mountains and caves are off.</summary>
    public sealed class WorldSettings
    {
        /// <summary>The client's palette, relative to the server's binaries: its header gives the types and the fingerprint.</summary>
        public string Palette { get; set; } = "PaletaDelMundo.json";
        public int Seed { get; set; } = 1152;
        public int MinX { get; set; } = -32;
        public int MinY { get; set; } = -16;
        public int MinZ { get; set; } = -32;
        public int Width { get; set; } = 64;
        public int Height { get; set; } = 32;
        public int Depth { get; set; } = 64;
        /// <summary>Water fills every cell below this height that is not ground.</summary>
        public int SeaLevel { get; set; }
        public float BaseHeight { get; set; } = -8f;
        public float Hills { get; set; } = 32f;
        public float HillScale { get; set; } = 96f;
    }
}
