/*
 * Player-level tests of the client against the server. Each builds its own Play, stands a
 * character on the island and drives it with console commands or direct transform moves. Outcomes
 * are checked on both sides: the client's transforms, scene and shown text, and the server's
 * character records and MapHandler cells. Where another client is needed, a RawPlayer joins as C3
 * and either watches the broadcasts or moves itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LiteNetLib;
using LiteNetLib.Utils;
using NetworkShared;
using NetworkShared.Packets.ServerClient;
using Networkshared.Packets.ClientServer;
using Networkshared.Packets.ServerClient;
using Renredor.Servidor;
using Renredor.Servidor.Handlers;
using UnityEngine;
using Xunit;

public class PlayerTests
{
    /// <summary>
    /// The server-side record for a character id; First throws if the server has no such character.
    /// </summary>
    private static CharacterRecord Record(Play play, string id) => play.Server.Characters.First(c => c.Id == id);

    [Fact]
    public void Entering_the_world_shows_the_player_standing_on_the_island_with_the_camera_following_it()
    {
        using var play = new Play();
        Character me = play.Stand("C1");
        CharacterRecord c = Record(play, "C1");
        Vector3 p = me.transform.position;
        // The server places a character OverTheGround above the top of the ground in the cell
        // holding its floored X and Z.
        Assert.Equal(c.Y - MovementHandler.OverTheGround, play.Server.Part<MapHandler>().GroundTop((int)Math.Floor(c.X), (int)Math.Floor(c.Z)));
        Assert.True(Vector3.Distance(new Vector3(c.X, c.Y, c.Z), p) < 0.01f);
        // F writes at most two decimals with invariant culture, so 3.5 shows as "3.5", 2.0 as "2"
        // and 1.234 as "1.23", matching the shown text.
        Assert.Contains("[PlayerId at (" + F(c.X) + ", " + F(c.Y) + ", " + F(c.Z) + ")]", play.Show());
        Assert.Contains("\"Aldara\"", play.Show());
        play.Do("wait 1");
        Assert.True(Vector3.Distance(p, me.transform.position) < 0.01f, "the player stands still on the ground");
        // The camera keeps a fixed offset of (0, 8, -7) from the player.
        Assert.Equal(me.transform.position + new Vector3(0f, 8f, -7f), Camera.main.transform.position);
    }

    [Fact]
    public void Holding_an_axis_walks_the_player_facing_its_way_and_the_server_hears_it()
    {
        using var play = new Play();
        Character me = play.Stand("C1");
        // A second client, which only watches what the server broadcasts about C1.
        using var watcher = RawPlayer.Enter(play, "bruno@renredor.test", "bruno-12345", "C3");
        Vector3 start = me.transform.position;
        play.Do("axis Horizontal 1");
        Assert.True(play.Until(() => me.transform.position.x > start.x + 1.5f, 10f));
        play.Do("axis Horizontal 0");
        // The Idle animation reaching the watcher marks that C1 has stopped walking.
        Assert.True(play.Until(() => watcher.Got<Net_OnAnimation>(a => a.Id == "C1" && a.AnimationType == "Idle"), 10f));
        Assert.InRange(Mathf.Abs(me.transform.position.z - start.z), 0f, 0.01f);
        // Walking toward +x turns the player to a yaw of 90 degrees.
        Assert.InRange(me.transform.eulerAngles.y, 89.9f, 90.1f);
        Assert.True(watcher.Got<Net_OnAnimation>(a => a.Id == "C1" && a.AnimationType == "Walking"));
        Assert.True(watcher.Got<Net_OnRotation>(r => r.PlayerId == "C1" && Mathf.Abs(r.Rotation.Y - 90f) < 0.1f));
        // The last position is sent up to 0.1 s after it, on its own channel: it may come after the Idle.
        Assert.True(play.Until(() => watcher.Got<Net_OnMovement>(m => m.PlayerId == "C1" && m.Position.X > start.x + 1.4f), 5f));
        // The server's record catches up with the client's position to within 0.05.
        Assert.True(play.Until(() => Math.Abs(me.transform.position.x - Record(play, "C1").X) < 0.05f, 5f));
    }

    [Fact]
    public void Walking_off_the_island_limits_is_corrected_by_the_server()
    {
        using var play = new Play();
        Character me = play.Stand("C1");
        // Limits[3] is the highest x (WorldTests walks x from Limits[0] to Limits[3]); edge is one
        // past it, so the player starts in the island's last column and walks right, off the
        // island.
        int edge = play.Server.Part<MapHandler>().Limits[3] + 1;
        me.transform.position = new Vector3(edge - 0.5f, me.transform.position.y, me.transform.position.z);
        play.Do("axis Horizontal 1");
        // The client logs this line when the server sends back a corrected position.
        Assert.True(play.Until(() => play.Logged("El servidor ha corregido la posición del jugador"), 10f));
        play.Do("axis Horizontal 0");
        play.Do("wait 1");
        // Both the client's transform and the server's record end up at or below edge.
        Assert.True(play.Until(() => me.transform.position.x <= edge && Record(play, "C1").X <= edge, 10f), "the player is back on the island");
    }

    [Fact]
    public void A_second_player_sees_the_first_appear_glide_and_disappear_when_it_logs_out()
    {
        using var play = new Play();
        Character me = play.Stand("C1");
        using var other = RawPlayer.Enter(play, "bruno@renredor.test", "bruno-12345", "C3");
        Assert.True(play.Until(() => GameObject.Find("Player C3") != null));
        Transform them = GameObject.Find("Player C3").transform;
        Assert.True(PlayersManager.Instance.TryGetPlayerNameAndDistance("C3", out string name, out float distance));
        Assert.Equal("Corvin", name);
        // The reported distance must equal the distance between the two transforms exactly.
        Assert.Equal(Vector3.Distance(me.transform.position, them.position), distance);

        // Frames of at most 20 ms of game time, however slow the machine, so the glide shows.
        Vector3 from = them.position, to = from + new Vector3(1f, 0f, 0f);
        var seen = new List<float>();
        float longest = Time.maximumDeltaTime;
        // Caps each frame at 0.02 s of game time; the finally restores the old cap so that later
        // tests are not affected.
        Time.maximumDeltaTime = 0.02f;
        try
        {
            other.Move(to);
            // Records x every frame until the remote player reaches the target exactly.
            Assert.True(play.Until(() => { seen.Add(them.position.x); return them.position == to; }, 10f));
        }
        finally { Time.maximumDeltaTime = longest; }
        // At least one sample lies between the ends, at least 0.05 from each, which shows a glide
        // rather than a jump.
        Assert.Contains(seen, x => x > from.x + 0.05f && x < to.x - 0.05f);

        // Inside the local player's vision box its bars are hidden, and shown again once it leaves.
        Canvas bars = them.GetComponentInChildren<Canvas>();
        Assert.True(bars.enabled);
        // 1.5 units from the local player, inside its vision box.
        other.Move(me.transform.position + new Vector3(1.5f, 0f, 0f));
        Assert.True(play.Until(() => !bars.enabled, 5f));
        Assert.DoesNotContain("\"Corvin\"", play.Show());
        other.Move(to);
        Assert.True(play.Until(() => bars.enabled, 5f));
        Assert.Contains("\"Corvin\"", play.Show());

        // Disconnects C3 now; the using's Dispose later returns at once.
        other.Dispose();
        Assert.True(play.Until(() => GameObject.Find("Player C3") == null, 10f));
        Assert.False(PlayersManager.Instance.TryGetPlayerNameAndDistance("C3", out _, out _));
    }

    [Fact]
    public void The_logout_button_disconnects_and_shows_the_login_screen()
    {
        using var play = new Play();
        play.Stand("C1");
        play.Do("click Logout - Button");
        Assert.True(play.Until(() => play.Scene == "00_Login"));
        Assert.Contains("Login - Button", play.Show());
        Assert.False(NetworkClient.Instance.IsConnected);
        // The server drops the session once the client has disconnected.
        Assert.True(play.Until(() => play.Server.Sessions.Count == 0, 10f));
    }

    [Fact]
    public void The_cut_over_the_player_follows_its_vision_box()
    {
        using var play = new Play();
        Character me = play.Stand("C1");
        MapHandler map = play.Server.Part<MapHandler>();
        BoxCollider box = me.transform.Find("VisionTrigger").GetComponent<BoxCollider>();
        Vector3 home = me.transform.position;
        // At the spawn point the vision box holds no solid cell and no cut objects exist.
        Assert.False(SolidIn(map, box.bounds));
        Assert.Empty(Cuts());

        // A spot near a slope, where the vision box takes in some of the island.
        Vector3 offset = box.bounds.center - home;
        // Tries 400 spots on a grid around home: x offsets run from -10 to 9 and z offsets from
        // -10 to 10 (i=1 gives (-9, -10)). Spots where GroundTop is null are skipped, each other
        // spot is lifted to standing height, and the first one whose shifted box holds a solid
        // cell is taken; First throws if there is none.
        Vector3 slope = Enumerable.Range(1, 400).Select(i => home + new Vector3(i % 20 - 10, 0f, i / 20 - 10))
            .Select(s => map.GroundTop((int)Math.Floor(s.x), (int)Math.Floor(s.z)) is float top ? new Vector3(s.x, top + MovementHandler.OverTheGround, s.z) : (Vector3?)null)
            .First(s => s.HasValue && SolidIn(map, new Bounds(s.Value + offset, box.bounds.size))).Value;
        // Moving the transform directly is enough for the cut to follow.
        me.transform.position = slope;
        Assert.True(play.Until(() => Cuts().Count > 0, 10f));
        Assert.True(SolidIn(map, box.bounds));

        me.transform.position = home;
        Assert.True(play.Until(() => Cuts().Count == 0, 10f));
    }

    /// <summary>
    /// Visits every integer cell that the bounds overlap, so min.x 2.3 and max.x 4.1 give x = 2, 3,
    /// 4; cell type 1 counts as solid.
    /// </summary>
    private static bool SolidIn(MapHandler map, Bounds b)
    {
        for (int x = (int)Math.Floor(b.min.x); x < Math.Ceiling(b.max.x); x++)
            for (int y = (int)Math.Floor(b.min.y); y < Math.Ceiling(b.max.y); y++)
                for (int z = (int)Math.Floor(b.min.z); z < Math.Ceiling(b.max.z); z++)
                    if (map.CellType(x, y, z) == 1) return true;
        return false;
    }

    /// <summary>
    /// Cut objects are found by their name alone, anywhere in the scene.
    /// </summary>
    private static List<Transform> Cuts() => UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "Dibujo cortado").ToList();

    private static string F(float f) => f.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
}

/// <summary>
/// Another player's client, plain: a LiteNetLib peer that logs in, picks a character, asks for the
/// map as the client does on entering 01_Main, sends movements, and keeps what the server sends.
