using System.Collections.Generic;
using System.Linq;
using Renredor.Servidor;
using Renredor.Servidor.Handlers;
using UnityEngine;
using Xunit;

public class NpcTests
{
    private static NpcSettings Npc(string id, string name, string gender, float x, float z) =>
        new NpcSettings { Id = id, Name = name, Gender = gender, X = x, Z = z };

    private static NpcId Shown(string id) => Object.FindObjectsOfType<NpcId>().FirstOrDefault(n => n.GetNpcId() == id);

    private static string At(float x, float y, float z) => $"[NpcId at ({N(x)}, {N(y)}, {N(z)})]";
    private static string N(float f) => f.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);

    [Fact]
    public void Entering_the_world_shows_the_npcs_with_their_names_and_health_where_the_server_puts_them()
    {
        using var play = new Play(adjust: s => s.Npcs = new List<NpcSettings>
        {
            new NpcSettings { Id = "N1", Name = "Mirela", Gender = "Female", Health = 80, MaxHealth = 100, X = 10.5f, Z = 12.5f },
            new NpcSettings { Id = "N2", Name = "Tobin", Gender = "Male", Health = 60, X = 14.5f, Y = 30f, Z = 11.5f },
        });
        PlayerTests.EnterWorld(play, "C1");
        Assert.True(play.Shows("\"Tobin\""));
        float ground = play.Server.Part<MapHandler>().GroundTop(10, 12).Value;
        string[] screen = play.Show().Split('\n');
        int mirela = System.Array.FindIndex(screen, l => l.Contains(At(10.5f, ground, 12.5f)));
        int tobin = System.Array.FindIndex(screen, l => l.Contains(At(14.5f, 30f, 11.5f)));
        Assert.True(mirela > 0 && tobin > 0, string.Join("\n", screen));
        Assert.Contains(screen.Skip(mirela).Take(4), l => l.Contains("\"Mirela\""));
        Assert.Contains(screen.Skip(mirela).Take(4), l => l.Contains("[slider 80/100]"));
        Assert.Contains(screen.Skip(tobin).Take(4), l => l.Contains("\"Tobin\""));
        Assert.Contains(screen.Skip(tobin).Take(4), l => l.Contains("[slider 60/60]"));
        Assert.NotNull(Shown("N1").transform.Find("ModelContainer").GetComponentInChildren<Animator>());
    }

    [Fact]
    public void Npcs_walk_turn_and_animate_as_the_server_says()
    {
        using var play = new Play(adjust: s => s.Npcs = new List<NpcSettings>
        {
            new NpcSettings { Id = "N1", Name = "Tobin", Gender = "Male", X = 10.5f, Z = 12.5f, Speed = 2f, Pause = 0.5f,
                Walk = new List<NpcPoint> { new NpcPoint { X = 12.5f, Z = 12.5f } } },
        });
        PlayerTests.EnterWorld(play, "C1");
        Assert.True(play.Until(() => Shown("N1") != null));
        Transform npc = Shown("N1").transform;
        Animator animator = npc.GetComponentInChildren<Animator>();
        bool Between() => npc.position.x > 10.6f && npc.position.x < 12.4f && animator.GetBool("IsWalking");
        Assert.True(play.Until(Between, 3f));
        float yaw = npc.eulerAngles.y;
        // It reaches one end facing it, stands idle there, then walks back turned round.
        Assert.True(play.Until(() => (npc.position.x == 10.5f || npc.position.x == 12.5f) && !animator.GetBool("IsWalking"), 3f), npc.position.x.ToString("R") + " " + animator.GetBool("IsWalking") + " " + string.Join(",", animator.OnParameters()));
        Assert.True(false, npc.position.x.ToString("R") + " yaw " + yaw + " now " + npc.eulerAngles.y + " rot " + npc.rotation);
        Assert.True(play.Until(Between, 3f));
        Assert.Equal((yaw + 180f) % 360f, npc.eulerAngles.y, 1f);
    }

    [Fact]
    public void An_npc_that_the_server_adds_later_appears()
    {
        using var play = new Play(adjust: s => s.Npcs = new List<NpcSettings>
        {
            new NpcSettings { Id = "N1", Name = "Mirela", Gender = "Female", X = 10.5f, Z = 12.5f },
            new NpcSettings { Id = "N9", Name = "Latecomer", Gender = "Male", X = 12.5f, Z = 10.5f, Delay = 4f },
        });
        PlayerTests.EnterWorld(play, "C1");
        Assert.True(play.Shows("\"Mirela\""));
        Assert.DoesNotContain("Latecomer", play.Show());
        Assert.True(play.Shows("\"Latecomer\"", 6f));
        Assert.Contains(At(12.5f, play.Server.Part<MapHandler>().GroundTop(12, 10).Value, 10.5f), play.Show());
    }
}
