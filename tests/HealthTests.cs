/*
 * Checks health, mana, stats, HUD panels and water effects, each on a fresh Play whose server
 * settings can be changed through adjust before it starts. The water facts read the server's map
 * through MapHandler. Floor scans a column downward for its top type-1 cell, and Place stands the
 * player on it. Sea and Shore choose columns by where GroundTop reports no ground and by how far
 * their floor lies below the land. Record fetches the server's CharacterRecord so its values can
 * be compared with what the client shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Networkshared.Packets.ServerClient;
using Renredor.Servidor;
using Renredor.Servidor.Handlers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HealthTests
{
    /// <summary>
    /// First throws when no record has that id.
    /// </summary>
    private static CharacterRecord Record(Play play, string id) => play.Server.Characters.First(c => c.Id == id);

    /// <summary>The world y of the top of the column's highest stone, dry or under water.</summary>
    private static int Floor(MapHandler map, int x, int z)
    {
        // Starts at Limits[4] and steps down while the cell isn't type 1, then returns one above
        // the hit: a stone at y 2 gives 3. If no stone is found down to Limits[1], the result is
        // Limits[1].
        int y = map.Limits[4];
        while (y >= map.Limits[1] && map.CellType(x, y, z) != 1) y--;
        return y + 1;
    }

    /// <summary>Puts the player standing on a column of the island.</summary>
    private static void Place(Character me, MapHandler map, int x, int z)
    {
        // Zeroing the velocity first stops a fall or step in progress from carrying on after the
        // move.
        me.GetComponent<Rigidbody>().velocity = Vector3.zero;
        // The +0.5 centres the player in the cell, and OverTheGround lifts it above the floor.
        me.transform.position = new Vector3(x + 0.5f, Floor(map, x, z) + MovementHandler.OverTheGround, z + 0.5f);
    }

    /// <summary>Columns under water, deepest first.</summary>
    private static IEnumerable<(int x, int z, int floor)> Sea(MapHandler map)
    {
        // Limits is read as min x, min y, min z, max x, max y, max z, matching how Floor uses
        // indices 1 and 4.
        int[] l = map.Limits;
        // Keeps every (x, z) column that has no GroundTop, pairs it with its floor, and sorts by
        // floor ascending, so the deepest comes first. OrderBy is stable, so ties keep their
        // x-then-z order.
        return Enumerable.Range(l[0], l[3] - l[0] + 1).SelectMany(x => Enumerable.Range(l[2], l[5] - l[2] + 1).Select(z => (x, z)))
            .Where(c => map.GroundTop(c.x, c.z) == null).Select(c => (c.x, c.z, Floor(map, c.x, c.z))).OrderBy(c => c.Item3);
    }

    /// <summary>A shore along x: dry land at (x, z) and behind it, and ahead two columns of sea one deep, then one two deep.</summary>
    private static (int x, int z, int dx) Shore(MapHandler map)
    {
        int[] l = map.Limits;
        // The margin of 3 on each side keeps x - dx and x + 3·dx inside the limits in both
        // directions.
        for (int z = l[2]; z <= l[5]; z++)
            for (int x = l[0] + 3; x <= l[3] - 3; x++)
                foreach (int dx in new[] { 1, -1 })
                {
                    // Needs dry ground at x and the same height one column behind; the pattern "is
                    // float g" unwraps the nullable.
                    if (!(map.GroundTop(x, z) is float g) || map.GroundTop(x - dx, z) != g) continue;
                    int[] floors = { Floor(map, x + dx, z), Floor(map, x + 2 * dx, z), Floor(map, x + 3 * dx, z) };
                    bool sea = new[] { 1, 2, 3 }.All(k => map.GroundTop(x + k * dx, z) == null);
                    // With ground at 5, the three sea floors ahead must be 4, 4 and 3.
                    if (sea && floors[0] == g - 1 && floors[1] == g - 1 && floors[2] == g - 2) return (x, z, dx);
                }
        // Reached only when no column in any row fits the pattern.
        throw new InvalidOperationException("The island has no shore.");
    }

    [Fact]
    public void Entering_the_world_fills_the_health_and_mana_bars_and_the_stats_from_the_server()
    {
        // adjust sets six starting values at once through a tuple assignment before the session
        // starts.
        using var play = new Play(adjust: s => (s.Health.Health, s.Health.Mana, s.Health.Experience, s.Health.TotalExperience, s.Health.Level, s.Health.NextLevel) = (80, 30, 40, 240, 3, 300));
        Character me = play.Stand("C1");
        // Health, mana and the stats come in three replies.
        string[] bars = { "Health - Slider [slider 80/100]", "Health - TMP \"80/100\"", "Mana - Slider [slider 30/50]", "Mana - TMP \"30/50\"" };
        // Passing the screen text as the message makes a failure print what was shown.
        Assert.True(play.Until(() => bars.All(play.Show().Contains)), play.Show());
        Slider bar = me.CharacterHealth.healthBar.GetComponent<Slider>(), mana = me.CharacterMana.manaBar.slider;
        // The maximums 100 and 50 aren't set by adjust, so they come from the unchanged settings.
        Assert.Equal((80f, 100f, 30f, 50f), (bar.value, bar.maxValue, mana.value, mana.maxValue));

        play.Do("click Stats - Button");
        string[] stats = { "Experience/Value - TMP \"40\"", "Total Experience/Value - TMP \"240\"", "Level/Value - TMP \"3\"", "Next Level/Value - TMP \"300\"", "Speed/Value - TMP \"2\"" };
        Assert.True(play.Until(() => stats.All(play.Show().Contains)), play.Show());

        // Another player's bars show its health, and it hears this one's.
        using var other = RawPlayer.Enter(play, "bruno@renredor.test", "bruno-12345", "C3");
        // This client's copy of the other player also reads 80, the value adjust set.
        Assert.True(play.Until(() => GameObject.Find("Player C3")?.GetComponent<CharacterHealth>().healthBar.GetComponent<Slider>().value == 80f));
        // The raw client must receive C1's health packet carrying the current 80.
        Assert.True(play.Until(() => other.Got<Net_OnCharacterHealth>(h => h.PlayerId == "C1" && h.Health.CurrentHealth == 80), 5f));
    }

    [Fact]
    public void The_experience_button_brings_the_servers_experience_into_the_stats_panel()
    {
        using var play = new Play();
        play.Stand("C1");
        play.Do("click Stats - Button");
        Assert.True(play.Shows("Experience/Value - TMP \"0\""));
        CharacterRecord c = Record(play, "C1");
        (c.Experience, c.TotalExperience, c.Level, c.NextLevel) = (55, 1055, 4, 400);
        play.Do("wait 0.5");
        // Half a second later the panel still reads 0, so the new values arrive only when the
        // button asks for them.
        Assert.Contains("Experience/Value - TMP \"0\"", play.Show());

        play.Do("click Experience - Button");
        Assert.True(play.Shows("Experience/Value - TMP \"55\""));
        string shown = play.Show();
        Assert.Contains("Total Experience/Value - TMP \"1055\"", shown);
        Assert.Contains("Level/Value - TMP \"4\"", shown);
        Assert.Contains("Next Level/Value - TMP \"400\"", shown);
    }

    [Fact]
    public void Each_HUD_button_opens_and_closes_its_panel()
    {
        using var play = new Play();
        play.EnterWorld("C1");
        foreach ((string button, string panel) in new[] { ("Stats", "Stats - Window"), ("Inventory", "Inventory - Panel"), ("Set", "Equipment - Panel"), ("Store", "Store - Window"), ("Exit", "Logout - Window") })
        {
            // The panel's state is read first, so the check holds whether a panel starts open or
            // shut.
            bool open = GameObject.Find(panel) != null;
            // The click must return empty text and flip the panel; the second click must flip it
            // back.
            Assert.Equal("", play.Do("click " + button + " - Button"));
            Assert.NotEqual(open, GameObject.Find(panel) != null);
            play.Do("click " + button + " - Button");
            Assert.Equal(open, GameObject.Find(panel) != null);
        }
    }

    [Fact]
    public void Walking_into_the_sea_slows_the_walk_and_the_animations_as_the_water_rises_and_land_gives_the_speed_back()
    {
        using var play = new Play();
        Character me = play.Stand("C1");
        MapHandler map = play.Server.Part<MapHandler>();
        (int x, int z, int dx) = Shore(map);
        // Has a value because Shore only returns a column with ground.
        float g = map.GroundTop(x, z).Value;
        Animator animator = me.GetComponent<Animator>();
        Rigidbody body = me.GetComponent<Rigidbody>();
        Place(me, map, x, z);
        // Lets the player settle on the land before walking.
        play.Do("wait 0.3");

        // The animation speed and the walking speed (units a second) by how deep the floor the
        // player stands on lies under the land's.
        var seen = new Dictionary<int, (float animation, float walk)>();
        // Samples per depth; seen keeps the latest reading, count how many there were.
        var count = new Dictionary<int, int>();
        // dx is +1 or -1, the side on which the sea lies.
        play.Do("axis Horizontal " + dx);
        Assert.True(play.Until(() =>
        {
            // Depth is the land height minus the floor under the player: ground 5 over floor 3
            // gives 2.
            int floor = Floor(map, (int)Math.Floor(me.transform.position.x), z), deep = (int)g - floor;
            // Samples only while resting on the floor, with no vertical speed and the collider's
            // bottom within 0.01 of it, so readings mid-step or mid-fall are skipped.
            if (Math.Abs(body.velocity.y) < 0.01f && Math.Abs(me.GetComponent<BoxCollider>().bounds.min.y - floor) < 0.01f)
            {
                seen[deep] = (animator.speed, Math.Abs(body.velocity.x));
                count[deep] = count.GetValueOrDefault(deep) + 1;
            }
            // Stops after three resting samples at depth 2.
            return count.GetValueOrDefault(2) >= 3;
        }, 20f));
        play.Do("axis Horizontal 0");
        Assert.InRange(seen[1].animation, 0.3f, 0.9f);
        Assert.True(seen[2].animation < seen[1].animation, "deeper water slows more");
        // The walk speed must be twice the animation speed to three decimals, the same ratio as on
        // land, where the speeds are 1 and 2.
        foreach (int k in new[] { 1, 2 }) Assert.Equal(2f * seen[k].animation, seen[k].walk, 3);

        Place(me, map, x, z);
        play.Do("axis Horizontal " + -dx);
        // Waits until the player is more than 0.3 from the column's centre on the land side.
        Assert.True(play.Until(() => (me.transform.position.x - x - 0.5f) * -dx > 0.3f, 5f));
        // Back on land, both speeds must return to exactly 1 and 2.
        Assert.Equal((1f, 2f), (animator.speed, Math.Abs(body.velocity.x)));
        play.Do("axis Horizontal 0");
    }

    [Fact]
    public void Deep_under_water_the_camera_background_takes_the_underwater_tint_and_loses_it_on_land()
    {
        using var play = new Play();
        Character me = play.Stand("C1");
        MapHandler map = play.Server.Part<MapHandler>();
        Camera camera = Camera.main;
        (CameraClearFlags flags, Color colour) = (camera.clearFlags, camera.backgroundColor);
        // Kept so the player can be moved straight back to land afterwards.
        Vector3 home = me.transform.position;
        // The camera stands 8 over the player and 7 behind it: the deepest sea with sea behind it too.
        (int x, int z, _) = Sea(map).First(c => c.z - 7 >= map.Limits[2] && Floor(map, c.x, c.z - 7) <= -4);
        Place(me, map, x, z);
        // Within 5 seconds, going under water must switch the camera to a solid colour that
        // differs from the one saved.
        Assert.True(play.Until(() => camera.clearFlags == CameraClearFlags.SolidColor, 5f));
        Assert.NotEqual(colour, camera.backgroundColor);
        // A plain move back with no Place; the original flags and colour must return.
        me.transform.position = home;
        Assert.True(play.Until(() => camera.clearFlags == flags, 5f));
        Assert.Equal(colour, camera.backgroundColor);
    }

    [Fact]
    public void Drowning_lowers_the_health_on_the_server_and_the_bar_until_death_plays_and_hides_the_bars()
    {
        // Starts at 20 health, so two drowning steps are enough to die.
        using var play = new Play(adjust: s => s.Health.Health = 20);
        Character me = play.Stand("C1");
        Assert.True(play.Shows("Health - TMP \"20/100\""));
        MapHandler map = play.Server.Part<MapHandler>();
        // Deep enough for the head (1.6 over the soles), not for the camera.
        (int x, int z, _) = Sea(map).Last(c => c.floor <= -3);
        // Sea is sorted deepest first, so Last picks the shallowest column with a floor at -3 or
        // below.
        Place(me, map, x, z);
        Assert.True(play.Shows("You cannot breathe underwater. Get out before you drown.", 2f));
        // Each step takes 10 from both the server record and the bar: 20 to 10, then 0.
        Assert.True(play.Shows("Health - TMP \"10/100\"", 5f));
        Assert.Equal(10, Record(play, "C1").Health);
        Assert.Equal(10f, me.CharacterHealth.healthBar.GetComponent<Slider>().value);

        Assert.True(play.Shows("You died.", 5f));
        Assert.Equal(0, Record(play, "C1").Health);
        Assert.True(me.CharacterHealth.Death);
        Assert.True(me.GetComponent<Animator>().GetBool("Death"));
        // The bars must hide within a second of death.
        Assert.True(play.Until(() => !me.CharacterHealth.healthBar.gameObject.activeSelf && !me.CharacterMana.manaBar.gameObject.activeSelf, 1f));
        // The text still reads 0/100 while the bars are hidden.
        Assert.Contains("Health - TMP \"0/100\"", play.Show());
    }
}
