/*
 * Checks the island the client builds from the server's chunks against the server's own map: chunk
 * count, colliders, ground heights and water depths. It also checks camera-based chunk visibility,
 * the ten-second welcome message, and refusal of a server whose palette fingerprint differs.
 */
using System;
using System.IO;
using System.Linq;
using LiteNetLib;
using Networkshared.Packets.ClientServer;
using Renredor.Mundo;
using Renredor.Servidor.Handlers;
using UnityEngine;
using Xunit;

public class WorldTests
{
    /// <summary>
    /// Returns an empty array when the world object does not exist, as it never does after a
    /// refused palette.
    /// </summary>
    private static Transform[] Chunks() =>
        GameObject.Find("Mundo del servidor")?.transform.Cast<Transform>().Where(t => t.name.StartsWith("Trozo ")).ToArray() ?? new Transform[0];

    /// <summary>
    /// Visible if any renderer under the chunk is in a camera's view as of the last frame.
    /// </summary>
    private static bool Shown(Transform chunk) => chunk.GetComponentsInChildren<MeshRenderer>().Any(r => r.isVisible);

    [Fact]
    public void Entering_builds_the_island_the_server_sends_and_hides_chunks_out_of_the_cameras_sight()
    {
        using var play = new Play();
        play.EnterWorld("C1");
        Assert.True(play.Until(() => MundoDelServidor.Listo, 20f));
        Assert.Equal(SimulationMode.FixedUpdate, Physics.simulationMode);

        MapHandler map = play.Server.Part<MapHandler>();
        int[] l = map.Limits;
        int stored = 0;
        // Counts the chunks that hold any non-zero cell. Each chunk covers 16³ = 4096 cells, and i
        // splits as x = i%16, y = i/256, z = i/16%16; for example, i = 300 gives (12, 1, 2).
        for (int cx = Trozos.TrozoDe(l[0]); cx <= Trozos.TrozoDe(l[3]); cx++)
            for (int cy = Trozos.TrozoDe(l[1]); cy <= Trozos.TrozoDe(l[4]); cy++)
                for (int cz = Trozos.TrozoDe(l[2]); cz <= Trozos.TrozoDe(l[5]); cz++)
                    if (Enumerable.Range(0, 4096).Any(i => map.CellType(cx * 16 + i % 16, cy * 16 + i / 256, cz * 16 + i / 16 % 16) != 0)) stored++;
        Assert.True(play.Logged($"El servidor manda {stored} trozos del mapa."));
        Transform[] chunks = Chunks();
        Assert.Equal(stored, chunks.Length);
        Assert.All(chunks, c => Assert.NotEmpty(c.GetComponentsInChildren<BoxCollider>()));
        // The show output lists one "Trozo … colliders]" line per built chunk.
        Assert.Equal(stored, play.Show().Split('\n').Count(line => line.StartsWith("Trozo ") && line.Contains(" colliders]")));
        Bounds[] boxes = chunks.SelectMany(c => c.GetComponentsInChildren<BoxCollider>()).Select(c => c.bounds).ToArray();

        // Across the island's middle: the client's ground boxes and the water over them are the server's cells.
        for (int x = l[0]; x <= l[3]; x++)
        {
            // Ground is one above the topmost type-1 cell in column x at z 0, and water is the
            // number of type-2 cells from there up.
            int ground = Enumerable.Range(l[1], l[4] - l[1] + 1).Last(y => map.CellType(x, y, 0) == 1) + 1;
            int water = Enumerable.Range(ground, l[4] - ground + 1).Count(y => map.CellType(x, y, 0) == 2);
            // The highest collider top over the cell's centre equals the ground height, to 3
            // decimals.
            Assert.Equal(ground, boxes.Where(b => b.min.x < x + 0.5f && b.max.x > x + 0.5f && b.min.z < 0.5f && b.max.z > 0.5f).Max(b => b.max.y), 3);
            Assert.Equal(water, MundoDelServidor.Instancia.HonduraEn(new Vector3(x + 0.5f, ground, 0.5f)), 3);
            // GroundTop gives the ground height only for a dry column and null where there is
            // water.
            Assert.Equal(water == 0 ? ground : (float?)null, map.GroundTop(x, 0));
        }

        // From above the island's top layer is in sight; from under its floor only the deepest layer is.
        Camera.main.transform.position = new Vector3(0f, l[4] + 8f, 0f);
        // A frame is needed before isVisible reflects the camera's new position.
        Host.Frame();
        Assert.All(chunks.Where(c => c.position.y == 0f), c => Assert.True(Shown(c), c.name));
        Camera.main.transform.position = new Vector3(0f, l[1] - 8f, 0f);
        Host.Frame();
        // From below, only the chunks under y = 0 are in sight.
        Assert.All(chunks, c => Assert.Equal(c.position.y < 0f, Shown(c)));
    }

    [Fact]
    public void The_server_welcomes_the_player_in_the_debug_panel_for_ten_seconds()
    {
        using var play = new Play();
        play.EnterWorld("C1");
        Assert.True(play.Shows("Debug Message \"Welcome to Renredor, Aldara!\""));
        float shown = Time.time;
        Assert.True(play.Until(() => !play.Show().Contains("Welcome to Renredor"), 30f));
        // The message must have lasted between 9 and 11 s of game time.
        Assert.InRange(Time.time - shown, 9f, 11f);
    }

    [Fact]
    public void A_server_whose_palette_differs_is_refused_and_no_island_is_built()
    {
        // Builds a two-type palette, computes its fingerprint and writes its header as base64 into
        // a temporary JSON file, which the server is then pointed at.
        var header = new CabeceraDelMundo { Nombre = "Otra paleta" };
        header.Tipos.Add(new PropiedadesDeTipo { Nombre = "Aire" });
        header.Tipos.Add(new PropiedadesDeTipo { Nombre = "Roca", Completas = 63, Opacas = 63, Dibuja = true, Colisiones = new[] { new ColisionDeCelda { MaterialFisico = -1 } } });
        header.HuellaDeLaPaleta = PaletaDeTrozos.CalcularHuella(header.Tipos, 1, 0);
        var other = ScriptableObject.CreateInstance<PaletaDeTrozos>();
        other.PonerCabecera(header);
        string file = Path.Combine(Path.GetTempPath(), "renredor-other-palette.json");
        File.WriteAllText(file, "{ \"Cabecera\": \"" + Convert.ToBase64String(other.Cabecera) + "\" }");
        try
        {
            using var play = new Play(adjust: s => s.World.Palette = file);
            play.EnterWorld("C1");
            Assert.True(play.Shows("Debug Message \"The map of the server does not match this version of the game. Please download the latest version.\""));
            play.Do("wait 1");
            Assert.Empty(Chunks());
            // The refused world is never marked ready.
            Assert.False(MundoDelServidor.Listo);
        }
        finally { File.Delete(file); }
    }
}
