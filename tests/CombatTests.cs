/*
 * Exercises targeting, bow fire, creature death, the spell button and the floor generator in the
 * running game. Each fact opens a fresh Play in a using block, sends text commands through
 * Play.Do, and reads results from three places: the scene text Play.Show returns, the shared
 * Host.Log, and live Unity objects. Click turns a world point into a mouse command at the matching
 * screen pixel. Armed walks the player to a bow and picks it up. The bow facts call Armed first,
 * so CharacterAttack holds a weapon before the wolf is clicked.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Networkshared.Packets.ServerClient;
using UnityEngine;
using Xunit;

public class CombatTests
{
    /// <summary>
    /// Upper bound in seconds handed to each Until and Shows call that waits for a reply.
    /// </summary>
    private const float Wait = 15f;

    [Fact]
    public void Clicking_the_creature_targets_it_and_shows_its_mark()
    {
        using var play = new Play();
        Character me = play.Stand("C1");
        // The mark must be absent first, or the later check could pass on a mark that was already
        // there.
        Assert.DoesNotContain("TargetFX", play.Show());
        // Aims one unit above the wolf's origin; Click projects that point onto the screen.
        Click(play, Wolf().transform.position + Vector3.up);
        Assert.True(play.Shows("TargetFX \"Target\"", Wait));
        // Assert.Same checks identity, so the target must be this wolf's own CreatureInteraction
        // component, not just an equal one.
        Assert.Same(Wolf().GetComponent<CreatureInteraction>(), me.CharacterAttack.CreatureTarget);
    }

    [Fact]
    public void Clicking_empty_ground_targets_nothing()
    {
        using var play = new Play();
        Character me = play.Stand("C1");
        // A point two units out on x and z and one unit below the player, away from the wolf.
        Click(play, me.transform.position + new Vector3(2f, -1f, 2f));
        // Waiting for the log line proves the click was handled, so the negative checks that
        // follow can't pass just because the click hadn't arrived yet.
        Assert.True(play.Until(() => play.Logged("No se ha seleccionado nada"), Wait));
        Assert.DoesNotContain("TargetFX", play.Show());
        Assert.Null(me.CharacterAttack.CreatureTarget);
    }

    [Fact]
    public void With_the_bow_picked_up_arrows_fly_to_the_targeted_creature_and_each_hit_lowers_its_bar_with_a_message()
    {
        using var play = new Play();
        Character me = Armed(play);
        Assert.Equal("30/30", Bar(play));
        Click(play, Wolf().transform.position + Vector3.up);
        Projectile arrow = null;
        // The assignment inside the lambda keeps the first Projectile found, so the checks below
        // follow that one arrow.
        Assert.True(play.Until(() => (arrow = UnityEngine.Object.FindObjectOfType<Projectile>()) != null, Wait));
        // Baseline gap between the arrow and the centre of the wolf's collider, taken at launch.
        float from = Vector3.Distance(arrow.transform.position, Aim());
        Assert.True(Vector3.Distance(me.transform.position, Wolf().transform.position) <= me.CharacterAttack.Weapon.Range);
        // Passes once the arrow is deactivated or has closed more than one unit of that gap; from
        // 6.0 it must get nearer than 5.0.
        Assert.True(play.Until(() => !arrow.gameObject.activeSelf || Vector3.Distance(arrow.transform.position, Aim()) < from - 1f, Wait), "the arrow flies to the wolf");
        // Each hit takes 10: first 30 to 20, then 20 to 10.
        Assert.True(play.Until(() => Bar(play) == "20/30", Wait));
        Assert.Contains("Debug Message \"Received 10 damage.\"", play.Show());
        // Counts the damage log lines after the first hit. The check below demands exactly twice
        // that after the second, so every hit logs the same number of lines.
        int said = Host.Log.Count(l => l.Contains("Received 10 damage."));
        Assert.True(play.Until(() => Bar(play) == "10/30", Wait));
        Assert.Equal(2 * said, Host.Log.Count(l => l.Contains("Received 10 damage.")));
    }

    [Fact]
    public void At_zero_health_the_creature_dies_plays_its_death_tells_the_server_and_can_no_longer_be_targeted()
    {
        using var play = new Play();
        Character me = Armed(play);
        // A second, raw client that only listens, used to see what the server broadcasts.
        using var watcher = RawPlayer.Enter(play, "bruno@renredor.test", "bruno-12345", "C3");
        watcher.Move(new Vector3(9.5f, 7f, -9.5f));
        Click(play, Wolf().transform.position + Vector3.up);
        CreatureHealth health = Wolf().GetComponent<CreatureHealth>();
        // Waits for the creature's own Death flag, which the 10-damage hits must bring about.
        Assert.True(play.Until(() => health.Death, Wait));
        Animator animator = Wolf().GetComponentInChildren<Animator>();
        Assert.True(animator.GetBool("Death"));
        // The watcher must receive a creature animation packet carrying the wolf's id and the
        // Death animation.
        Assert.True(play.Until(() => watcher.Got<Net_OnAnimation>(a => a.EntityType == EntityType.Creature && a.Id == "Cr1" && a.AnimationType == "Death"), Wait));
        string screen = play.Show();
        // The wolf's object stays in the scene after death; only its bar and mark go.
        Assert.Contains("Wolf [CreatureId at", screen);
        Assert.Null(Bar(play));
        Assert.DoesNotContain("TargetFX", screen);
        // Within 5 seconds the animator must be switched off, so the body holds its final pose.
        Assert.True(play.Until(() => !animator.enabled, 5f), "the last pose stays");

        // Gives the client 1.2 seconds before checking that the dead wolf is no longer the target.
        play.Do("wait 1.2");
        Assert.Null(me.CharacterAttack.CreatureTarget);
        // A new click is still logged as exactly one more target attempt, yet it must leave no
        // target, no mark and no arrow.
        int clicked = Host.Log.Count(l => l.Contains("CreatureTargeted: Wolf"));
        Click(play, Wolf().transform.position + Vector3.up);
        play.Do("wait 1.2");
        Assert.Equal(clicked + 1, Host.Log.Count(l => l.Contains("CreatureTargeted: Wolf")));
        Assert.DoesNotContain("TargetFX", play.Show());
        Assert.Null(me.CharacterAttack.CreatureTarget);
        Assert.Null(UnityEngine.Object.FindObjectOfType<Projectile>());
    }

    [Fact]
    public void The_spell_button_makes_its_object()
    {
        using var play = new Play();
        play.EnterWorld("C1");
        // Counts scene lines ending in the quoted Spell name: none before the click, exactly one
        // after.
        Assert.DoesNotContain(play.Show().Split('\n'), l => l.EndsWith(" \"Spell\""));
        play.Do("click Spell - Button");
        Assert.Single(play.Show().Split('\n'), l => l.EndsWith(" \"Spell\""));
        // The spawned clone must stand at the fixed point (0, 2, 0).
        Assert.Equal(new Vector3(0f, 2f, 0f), GameObject.Find("Spell(Clone)").transform.position);
    }

    [Fact]
    public void The_floor_generator_lays_its_tiles()
    {
        using var play = new Play();
        play.EnterWorld("C1");
        // A short wait so the generator has laid its tiles before they are counted.
        play.Do("wait 0.1");
        GeneradorSuelo floor = UnityEngine.Object.FindObjectOfType<GeneradorSuelo>();
        Transform[] tiles = floor.transform.Cast<Transform>().ToArray();
        // One child per grid cell: ancho times largo, so 10 by 10 would give 100 tiles.
        Assert.Equal(floor.ancho * floor.largo, tiles.Length);
        Assert.All(tiles, t => Assert.Contains(t.name, new[] { "Suelo 1(Clone)", "Suelo 2(Clone)" }));
        // As many distinct positions as tiles, so no two tiles share a spot.
        Assert.Equal(tiles.Length, tiles.Select(t => t.position).Distinct().Count());
    }

    // ---- the player's steps ---------------------------------------------------------------------

    /// <summary>Enters with C1, walks to the nearest floor bow and picks it up: it is worn at once.</summary>
    private static Character Armed(Play play)
    {
        Character me = play.Stand("C1");
        // Floor items arrive from the server after entering, so the test waits for a bow to be
        // spawned.
        Assert.True(play.Until(() => UnityEngine.Object.FindObjectsOfType<ItemToAdd>().Any(i => i.InventoryItem?.Name == "Short Bow"), Wait));
        ItemToAdd bow = UnityEngine.Object.FindObjectsOfType<ItemToAdd>().Where(i => i.InventoryItem?.Name == "Short Bow")
            .OrderBy(i => Vector3.Distance(i.transform.position, me.transform.position)).First();
        // On each poll the axes are re-aimed along the flat direction to the bow. y is zeroed so a
        // height difference can't keep the player walking, and the loop stops within half a unit.
        bool there = play.Until(() =>
        {
            Vector3 d = bow.transform.position - me.transform.position;
            d.y = 0f;
            if (d.magnitude < 0.5f) return true;
            play.Do("axis Horizontal " + F(d.normalized.x));
            play.Do("axis Vertical " + F(d.normalized.z));
            return false;
        }, 30f);
        // The axes are reset even after a timeout, so the player stops before the assertion can
        // fail.
        play.Do("axis Horizontal 0");
        play.Do("axis Vertical 0");
        Assert.True(there);
        Assert.True(play.Shows("Pick Up - Button", Wait));
        play.Do("click Pick Up - Button");
        // Picking up the bow equips it, which shows as the attack's weapon name.
        Assert.True(play.Until(() => me.CharacterAttack.Weapon?.Name == "Short Bow", Wait));
        return me;
    }

    /// <summary>Moves the mouse over a point of the world, as the camera shows it, and clicks.</summary>
    private static void Click(Play play, Vector3 world)
    {
        Camera cam = Camera.main;
        // Rotating the offset by the camera's inverse rotation puts the point in camera space,
        // with z as its depth along the view.
        Vector3 local = Quaternion.Inverse(cam.transform.rotation) * (world - cam.transform.position);
        // Half the view's height at that depth, from the vertical field of view: a 60° view at
        // depth 10 gives tan 30° × 10 ≈ 5.77.
        float h = Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
        // Dividing by the half-height (and half-width, h × aspect) gives -1..1 across the view;
        // halving and adding 0.5 maps that to 0..1, then it is scaled to pixels. A point on the
        // view axis lands at the screen centre.
        float x = (local.x / (h * cam.aspect) * 0.5f + 0.5f) * cam.pixelWidth, y = (local.y / h * 0.5f + 0.5f) * cam.pixelHeight;
        play.Do("mouse " + F(x) + " " + F(y));
        // A short wait so the click is handled before the caller checks anything.
        play.Do("wait 0.1");
    }

    /// <summary>The wolf's health bar as the screen shows it (the only bar out of 30), or null when hidden.</summary>
    private static string Bar(Play play) => Regex.Match(play.Show(), @"HealthBar\S* \[slider (\d+/30)\]") is { Success: true } m ? m.Groups[1].Value : null;

    private static GameObject Wolf() => GameObject.Find("Wolf");
    /// <summary>
    /// The aim point is the bounds centre of the first BoxCollider found in the wolf's hierarchy.
    /// </summary>
    private static Vector3 Aim() => Wolf().GetComponentInChildren<BoxCollider>().bounds.center;
    /// <summary>
    /// Up to three decimals with a dot in any culture, so 1.23456 is sent as "1.235".
    /// </summary>
    private static string F(float f) => f.ToString("0.###", CultureInfo.InvariantCulture);
}
