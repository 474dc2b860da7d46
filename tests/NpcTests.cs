/*
 * Checks that NPCs defined in the server settings appear in the client world with their names and
 * health bars. It also checks that they walk, turn and animate along their routes, and that an NPC
 * added after a delay appears later. Each test adjusts the Play settings with its NPC list and
 * enters the world with a character. It then reads NPCs either through their NpcId component in
 * the scene or through the Show dump lines around an NPC's position.
 */
using System.Collections.Generic;
using System.Linq;
using Renredor.Servidor;
using Renredor.Servidor.Handlers;
using UnityEngine;
using Xunit;

public class NpcTests
{
    /// <summary>
    /// Searches every NpcId in the scene for this id; it returns null when none matches, which
    /// Until polls on.
    /// </summary>
    private static NpcId Shown(string id) => Object.FindObjectsOfType<NpcId>().FirstOrDefault(n => n.GetNpcId() == id);

    /// <summary>The lines that `show` prints for the NPC standing at this spot: its root and what hangs under it.</summary>
    private static string[] ShownAt(Play play, float x, float y, float z)
    {
        // Coordinates print with at most two decimals in invariant culture, e.g. 10.5 as "10.5"
        // and 30 as "30", and must match the dump's format.
        string at = $"[NpcId at ({F(x)}, {F(y)}, {F(z)})]";
        string[] screen = play.Show().Split('\n');
        int i = System.Array.FindIndex(screen, l => l.Contains(at));
        // The match must come after the first line; that line and the next three are returned.
        Assert.True(i > 0, "no NPC " + at + " in\n" + string.Join("\n", screen));
        return screen.Skip(i).Take(4).ToArray();
    }

    private static string F(float f) => f.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);

    [Fact]
    public void Entering_the_world_shows_the_npcs_with_their_names_and_health_where_the_server_puts_them()
    {
        using var play = new Play(adjust: s => s.Npcs = new List<NpcSettings>
        {
            new NpcSettings { Id = "N1", Name = "Mirela", Gender = "Female", Health = 80, MaxHealth = 100, X = 10.5f, Z = 12.5f },
            new NpcSettings { Id = "N2", Name = "Tobin", Gender = "Male", Health = 60, X = 14.5f, Y = 30f, Z = 11.5f },
        });
        play.EnterWorld("C1");
        Assert.True(play.Shows("\"Tobin\""));
        // With no Y in the settings, the NPC stands on the ground top the server map reports for
        // cell (10, 12); the other NPC keeps its explicit height 30.
        string[] mirela = ShownAt(play, 10.5f, play.Server.Part<MapHandler>().GroundTop(10, 12).Value, 12.5f);
        Assert.Contains(mirela, l => l.Contains("\"Mirela\""));
        Assert.Contains(mirela, l => l.Contains("[slider 80/100]"));
        string[] tobin = ShownAt(play, 14.5f, 30f, 11.5f);
        Assert.Contains(tobin, l => l.Contains("\"Tobin\""));
        // With no MaxHealth given, the bar shows 60 of 60.
        Assert.Contains(tobin, l => l.Contains("[slider 60/60]"));
        // The model hangs under ModelContainer and carries an Animator.
        Assert.NotNull(Shown("N1").transform.Find("ModelContainer").GetComponentInChildren<Animator>());
    }

    [Fact]
    public void Npcs_walk_turn_and_animate_as_the_server_says()
    {
        using var play = new Play(adjust: s => s.Npcs = new List<NpcSettings>
        {
            new NpcSettings { Id = "N1", Name = "Tobin", Gender = "Male", X = 10.5f, Z = 12.5f, Speed = 2f, Pause = 1f,
                Walk = new List<NpcPoint> { new NpcPoint { X = 12.5f, Z = 12.5f } } },
        });
        play.EnterWorld("C1");
        Assert.True(play.Until(() => Shown("N1") != null));
        Transform npc = Shown("N1").transform;
        Animator animator = npc.GetComponentInChildren<Animator>();
        // Walking means strictly between the two ends, 10.5 and 12.5, with a 0.1 margin, while
        // IsWalking is set.
        bool Walking() => npc.position.x > 10.6f && npc.position.x < 12.4f && animator.GetBool("IsWalking");
        Assert.True(play.Until(Walking, 6f));
        float yaw = npc.eulerAngles.y;
        // It reaches the end it faces, stands there idle, then walks back turned round.
        Assert.True(play.Until(() => !animator.GetBool("IsWalking"), 3f));
        // The yaw while walking tells which end was the target: below 180 means facing +X at 90
        // degrees toward 12.5, otherwise 270 toward 10.5.
        Assert.Equal(yaw < 180f ? 12.5f : 10.5f, npc.position.x, 0.01f);
        Assert.Equal(yaw < 180f ? 90f : 270f, yaw, 0.5f);
        Assert.True(play.Until(Walking, 3f));
        // Walking back reverses the heading, e.g. 90 becomes 270.
        Assert.Equal((yaw + 180f) % 360f, npc.eulerAngles.y, 0.5f);
    }

    [Fact]
    public void An_npc_that_the_server_adds_later_appears()
    {
        using var play = new Play(adjust: s => s.Npcs = new List<NpcSettings>
        {
            new NpcSettings { Id = "N1", Name = "Mirela", Gender = "Female", X = 10.5f, Z = 12.5f },
            new NpcSettings { Id = "N9", Name = "Latecomer", Gender = "Male", X = 12.5f, Z = 10.5f, Delay = 4f },
        });
        play.EnterWorld("C1");
        Assert.True(play.Shows("\"Mirela\""));
        // Delay 4 keeps the second NPC out of the first dump, and it must appear within the longer
        // wait given to Shows.
        Assert.DoesNotContain("Latecomer", play.Show());
        Assert.True(play.Shows("\"Latecomer\"", 10f));
        // The late NPC also stands on the ground top of its cell (12, 10).
        Assert.Contains(ShownAt(play, 12.5f, play.Server.Part<MapHandler>().GroundTop(12, 10).Value, 10.5f), l => l.Contains("\"Latecomer\""));
    }
}
