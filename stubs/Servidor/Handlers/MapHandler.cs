// Part of the game server's stand-in: the island. It is generated at start from the header of the
// client's palette (so type ids and fingerprint match) and read back from the world file; each map
// request gets the map's info and every stored chunk, and the first one after a character was chosen
// also brings that character into the world, where it is welcomed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using NetworkShared;
using NetworkShared.Attributes;
using Networkshared.Packets.ServerClient;
using Renredor.Mundo;

namespace Renredor.Servidor.Handlers
{
    [HandlerRegister(PacketType.MapRequest)]
    public sealed class MapHandler : IPacketHandler
    {
        /// <summary>Islands already made in this process, by palette and parameters.</summary>
        private static readonly Dictionary<string, Island> Made = new Dictionary<string, Island>();
        private readonly GameServer _server;
        private readonly Island _island;

        public MapHandler(GameServer server)
        {
            _server = server;
            _island = Make(server.Settings.World);
            server.Entered += s => server.Send(s.PeerId, new Net_OnServerMessage { Message = $"Welcome to Renredor, {s.Character.Name}!" });
        }

        /// <summary>The island in cells, inclusive: MinX, MinY, MinZ, MaxX, MaxY, MaxZ.</summary>
        public int[] Limits => (int[])_island.Limits.Clone();

        /// <summary>The type id of a cell (0 air, or anything outside the island).</summary>
        public ushort CellType(int x, int y, int z) => _island.Type(x, y, z);

        /// <summary>The world y of the top of the column's highest solid cell; null under water or with no ground.</summary>
        public float? GroundTop(int x, int z)
        {
            int[] l = _island.Limits;
            return x < l[0] || x > l[3] || z < l[2] || z > l[5] ? null : _island.Tops[x - l[0], z - l[2]];
        }

        /// <summary>
        /// The character enters before the map goes out, so that the welcome reaches the client first and a
        /// client that refuses the map shows its refusal over it.
        /// </summary>
        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            if (_server.Sessions.TryGetValue(connectionId, out Session session) && session.Character != null) _server.Enter(session);
            _server.Send(connectionId, new Net_OnMapInfo { PaletteFingerprint = _island.Fingerprint, Chunks = _island.Chunks.Count, Bounds = _island.Limits });
            foreach (KeyValuePair<long, byte[]> chunk in _island.Chunks)
                _server.Send(connectionId, new Net_OnMapChunk { Key = chunk.Key, Data = chunk.Value });
        }

        private sealed class Island
        {
            public int Fingerprint;
            public int[] Limits;
            /// <summary>The chunks as the world file stores them, and decoded.</summary>
            public readonly List<KeyValuePair<long, byte[]>> Chunks = new List<KeyValuePair<long, byte[]>>();
            public readonly Dictionary<long, DatosDeTrozo> Cells = new Dictionary<long, DatosDeTrozo>();
            public float?[,] Tops;

            public ushort Type(int x, int y, int z) =>
                Cells.TryGetValue(Trozos.Clave(Trozos.TrozoDe(x), Trozos.TrozoDe(y), Trozos.TrozoDe(z)), out DatosDeTrozo d)
                    ? d.Tipo(Trozos.LocalDe(x), Trozos.LocalDe(y), Trozos.LocalDe(z)) : (ushort)0;
        }

        private static Island Make(WorldSettings w)
        {
            string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, w.Palette));
            string key = json + JsonSerializer.Serialize(w);
            lock (Made)
            {
                if (Made.TryGetValue(key, out Island made)) return made;
                using JsonDocument palette = JsonDocument.Parse(json);
                CabeceraDelMundo header;
                using (var reader = new BinaryReader(new MemoryStream(palette.RootElement.GetProperty("Cabecera").GetBytesFromBase64())))
                    header = CabeceraDelMundo.Leer(reader);
                bool[] solid = header.Tipos.Select(t => t.Colisiones.Any(c => !c.Trigger)).ToArray();
                bool[] liquid = new bool[solid.Length];
                if (palette.RootElement.TryGetProperty("Bloques", out JsonElement blocks))
                    foreach ((JsonElement b, int i) in blocks.EnumerateArray().Select((b, i) => (b, i)))
                        if (i < liquid.Length) liquid[i] = b.TryGetProperty("Liquido", out JsonElement l) && l.GetBoolean();
                ushort stone = (ushort)Array.IndexOf(solid, true), water = (ushort)Math.Max(0, Array.IndexOf(liquid, true));

                var p = new ParametrosDelGenerador
                {
                    Semilla = w.Seed, MinX = w.MinX, MinY = w.MinY, MinZ = w.MinZ, Ancho = w.Width, Alto = w.Height, Fondo = w.Depth,
                    NivelDelMar = w.SeaLevel, AlturaBase = w.BaseHeight, Colinas = w.Hills, EscalaDeColinas = w.HillScale, Montanas = 0f,
                    GrosorDeCuevas = 0f, TipoAgua = water,
                    TipoSuperficie = stone, TipoHierba = stone, TipoArena = stone, TipoTierra = stone, TipoPiedra = stone, TipoCumbre = stone,
                };
                string file = Path.Combine(Path.GetTempPath(), "renredor-" + Guid.NewGuid().ToString("N") + ".mundo");
                var state = new EstadoDelGenerador();
                var island = new Island();
                try
                {
                    GeneradorDeMundo.Generar(p, header, file, state, CancellationToken.None);
                    if (state.Error != "") throw new InvalidOperationException("The island could not be generated: " + state.Error);
                    using ArchivoDeMundo world = ArchivoDeMundo.Abrir(file);
                    island.Fingerprint = world.Cabecera.HuellaDeLaPaleta;
                    island.Limits = world.Cabecera.Limites;
                    foreach (long chunk in world.Claves())
                    {
                        island.Chunks.Add(new KeyValuePair<long, byte[]>(chunk, world.LeerBytes(chunk)));
                        island.Cells[chunk] = world.LeerTrozo(chunk);
                    }
                }
                finally { File.Delete(file); }

                int[] lim = island.Limits;
                island.Tops = new float?[lim[3] - lim[0] + 1, lim[5] - lim[2] + 1];
                for (int x = lim[0]; x <= lim[3]; x++)
                    for (int z = lim[2]; z <= lim[5]; z++)
                        for (int y = lim[4]; y >= lim[1]; y--)
                        {
                            ushort t = island.Type(x, y, z);
                            if (t >= solid.Length || !solid[t]) continue;
                            ushort above = island.Type(x, y + 1, z);
                            if (above >= liquid.Length || !liquid[above]) island.Tops[x - lim[0], z - lim[2]] = y + 1;
                            break;
                        }
                Console.WriteLine($"[server] island of {island.Chunks.Count} chunks, ground {state.AlturaMinima}..{state.AlturaMaxima}, {state.CeldasDeAgua} water cells, made in {state.Segundos:0.00} s");
                return Made[key] = island;
            }
        }
    }
}
