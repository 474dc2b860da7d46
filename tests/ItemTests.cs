/*
 * Checks floor items, pick-up rules, the backpack and equipment menus, and what another player
 * sees, each on a fresh Play. The reference is the server's floor list from
 * SceneItemStatusHandler, compared with the ItemToAdd objects the client spawns. PickUp moves the
 * player onto an item (WalkTo steers there with the axes) and clicks the button. Taken then waits
 * for the item's object to be destroyed; Refused waits for the message to be logged again and
 * checks the floor quantity is unchanged. Steps within a fact depend on earlier ones, since each
 * pick-up changes what is worn, what the backpack holds and what is left on the floor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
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
using UnityEngine.UI;
using Xunit;

public class ItemTests
{
    /// <summary>
    /// The slot count the backpack window is expected to open with.
    /// </summary>
    private const int BackpackSlots = 3;
    /// <summary>How long a reply may take: frames run slow while the island is still being built.</summary>
    private const float Wait = 15f;

    [Fact]
    public void Entering_shows_the_floor_items_the_old_item_list_and_the_old_inventory_panel()
    {
        // Besides the settings' items: arrows coded as a weapon, a backpack that is plain
        // equipment, and a backpack of two slots.
        using var play = new Play(adjust: s => s.Items.Floor.AddRange(new[]
        {
            new FloorItemSettings { Id = "Arrows3", Type = "EquipmentItem", ItemCode = "Weapon", Name = "Arrows", Icon = "ArrowsIcon", Slot = "Quiver", X = 8, Z = 4 },
            new FloorItemSettings { Id = "Satchel1", Type = "EquipmentItem", ItemCode = "Container", Name = "Backpack", Icon = "BackpackIcon", Slot = "Backpack", X = 8, Z = -4 },
            new FloorItemSettings { Id = "Pouch1", Type = "ContainerItem", ItemCode = "Container", Name = "Backpack", Icon = "BackpackIcon", Slot = "Backpack", Slots = 2, X = -8, Z = -4 },
        }));
        EnterWorld(play);
        // The server's own list is the reference the client's objects are checked against.
        List<FloorItem> floor = play.Server.Part<SceneItemStatusHandler>().Floor;
        int world = play.Server.Settings.Items.World.Count;
        // The floor items and the old item list come in two replies.
        Assert.True(play.Until(() => OnFloor().Count == floor.Count && GameObject.Find("ItemContainer").transform.childCount == world));
        string screen = play.Show();
        foreach (FloorItem f in floor)
        {
            // Positions are written with at most two decimals, as At formats them.
            Assert.Contains("[ItemId at (" + At(f.Position) + ")]", screen);
            // Single requires exactly one client object per server id.
            ItemToAdd shown = OnFloor().Single(i => i.GetComponent<ItemId>().GetItemId() == f.Id);
            Assert.Equal((f.Stack.Item.Name, f.Stack.Quantity), (shown.InventoryItem.Name, shown.QuantityToAdd));
            Assert.Equal(f.Stack.Item.Icon, shown.InventoryItem.Icon.name);
            Assert.Contains("\"" + f.Stack.Item.Name + "\"", screen);
        }
        Assert.IsType<WeaponItem>(OnFloor("Short Bow").First().InventoryItem);
        Assert.Equal(10, ((WeaponItem)OnFloor("Short Bow").First().InventoryItem).Damage);
        Assert.Equal(25, ((HealthPotionItem)OnFloor("Health Potion").First().InventoryItem).HealthAmount);

        // World items stand at the ground height Ground gives for their x and z.
        foreach (WorldItemSettings w in play.Server.Settings.Items.World)
            Assert.Contains("[ItemId at (" + At(SceneItemStatusHandler.Ground(play.Server, w.X, w.Z)) + ")]", screen);

        // The panel's slots are made from their prefab as it starts, and show the list.
        Assert.Contains("Inventory Slot(Clone)#2 [button \"2\"]", screen);
        Assert.Contains("Inventory Slot(Clone)#3 [button \"3\"]", screen);
        // Four slots: three icons from the list, then an empty slot whose Icon returns null.
        Assert.Equal(new[] { "MapIcon", "RopeIcon", "TorchIcon", null },
            GameObject.Find("Inventory Slots").transform.Cast<Transform>().Select(t => Icon(t.gameObject)).ToArray());
        // Clicking a filled slot must open the item actions menu.
        play.Do("click Inventory Slot(Clone)#1");
        Assert.Contains("\"Item actions\"", play.Show());
    }

    [Fact]
    public void Walking_up_to_items_and_picking_them_up_wears_them_or_puts_them_in_the_backpack()
    {
        using var play = new Play();
        Character me = EnterWorld(play);
        // Baseline speed to compare with once the boots are worn.
        float speed = Speed(play);
        ItemToAdd boots = OnFloor("Leather Boots").First();
        // The id is kept because the boots' object is destroyed when they are picked up.
        string bootsId = boots.GetComponent<ItemId>().GetItemId();
        Assert.DoesNotContain("Pick Up - Button", play.Show());
        Assert.True(WalkTo(play, me, boots.transform.position), "at " + me.transform.position + " for " + boots.transform.position);
        Assert.True(play.Shows("Pick Up - Button [button \"Pick up\"]", Wait));
        play.Do("click Pick Up - Button");
        Assert.True(play.Until(() => Icon(GameObject.Find("Feet - Slot")) == "LeatherBootsIcon", Wait));
        // Wearing the boots raises the shown speed by exactly 1.
        Assert.Equal(speed + 1f, Speed(play));
        // The boots must be gone both from the client's objects and from the server's floor list.
        Assert.True(play.Until(() => OnFloor().All(i => i.GetComponent<ItemId>().GetItemId() != bootsId), Wait));
        Assert.DoesNotContain(play.Server.Part<SceneItemStatusHandler>().Floor.ToList(), f => f.Id == bootsId);

        PickUp(play, me, OnFloor("Backpack").First());
        Assert.True(play.Shows("Title - TMP \"Backpack\"", Wait));
        // The backpack window opens with exactly BackpackSlots slots.
        Assert.Equal(BackpackSlots, BagSlots().Count);
        Assert.Equal("BackpackIcon", Icon(GameObject.Find("Backpack - Slot")));
        // Closed, it opens again from its equipment slot's menu.
        play.Do("click Close - Button");
        // Closing removes the title, and the equipment slot's Open reopens it.
        Assert.DoesNotContain("Title - TMP \"Backpack\"", play.Show());
        play.Do("click Backpack - Slot");
        Assert.Contains("Use - Button [button \"Open\"]", play.Show());
        play.Do("click Use - Button");
        Assert.Contains("Title - TMP \"Backpack\"", play.Show());

        ItemToAdd potions = OnFloor("Health Potion").Single(i => i.QuantityToAdd == 3);
        PickUp(play, me, potions);
        Assert.True(play.Until(() => Icon(BagSlots()[0]) == "HealthPotionIcon", Wait));
        Assert.Contains("Slot(Clone)#1 [button \"3\"]", play.Show());
        // Unity's == treats a destroyed object as null, so this waits for the whole stack to be
        // taken.
        Assert.True(play.Until(() => potions == null, Wait), "the whole stack left the floor");
    }

    [Fact]
    public void Pick_up_rules_wear_store_refuse_with_a_message_or_leave_the_rest_on_the_floor()
    {
        using var play = new Play();
        Character me = EnterWorld(play);
        // With no backpack and nothing to wear, the potion is refused.
        Refused(play, me, OnFloor("Health Potion").Single(i => i.QuantityToAdd == 3), "You need a backpack to pick up Health Potion.");
        Taken(play, me, OnFloor("Leather Boots").First());
        // A second pair can't be worn and has nowhere else to go.
        Refused(play, me, OnFloor("Leather Boots").First(), "You already have Leather Boots equipped and no backpack to store Leather Boots.");
        Taken(play, me, OnFloor("Arrows").Single(i => i.QuantityToAdd == 15));
        // The same stackable item worn with room: worn up to its maximum, the rest stays on the floor.
        ItemToAdd arrows = OnFloor("Arrows").Single();
        PickUp(play, me, arrows);
        // With 15 worn and a maximum of 20, only 5 are taken and 5 stay, so the floor stack held
        // 10.
        Assert.True(play.Until(() => arrows.QuantityToAdd == 5, Wait));
        Assert.Equal(20, EquipmentManager.Instance.currentEquipment[(int)EquipmentSlot.Quiver].Quantity);
        Refused(play, me, arrows, "You already carry 20 Arrows, the maximum, and you have no backpack to store more.");

        // From here the backpack holds what can't be worn, filling slots in the order taken.
        Taken(play, me, OnFloor("Backpack").First());
        Refused(play, me, OnFloor("Backpack").Single(), "You are already wearing Backpack. Drop it to pick up this one.");
        Taken(play, me, arrows);
        Taken(play, me, OnFloor("Leather Boots").Single());
        Taken(play, me, OnFloor("Health Potion").Single(i => i.QuantityToAdd == 3));
        // Arrows 5, boots with no count label (Label gives ""), potions 3.
        Assert.Equal(new[] { "5", "", "3" }, BagSlots().Select(Label).ToArray());
        Assert.Equal(new[] { "ArrowsIcon", "LeatherBootsIcon", "HealthPotionIcon" }, BagSlots().Select(Icon).ToArray());

        // All three slots are in use, so a new kind of item is refused.
        Refused(play, me, OnFloor("Mana Potion").Single(), "Not enough space in your backpack.");
        // A full backpack still takes what fits on a stack of the same item.
        ItemToAdd potions = OnFloor("Health Potion").Single();
        PickUp(play, me, potions);
        // The slot of 3 potions fills to 10, and the floor stack keeps 3, so 7 of its 10 were
        // taken.
        Assert.True(play.Until(() => potions.QuantityToAdd == 3 && Label(BagSlots()[2]) == "10", Wait));
        Refused(play, me, potions, "Not enough space in your backpack.");
        // The weapon slot is still empty, so the first bow is worn; the second finds no room.
        Taken(play, me, OnFloor("Short Bow").First());
        Refused(play, me, OnFloor("Short Bow").Single(), "Your backpack is full: you can't pick up Short Bow.");
    }

    [Fact]
    public void The_backpack_menu_uses_equips_moves_and_drops_and_the_equipment_menu_unequips_and_drops()
    {
        // Starts at 50 health so the potion's 25 is visible: 50 to 75.
        using var play = new Play(adjust: s => s.Health.Health = 50);
        Character me = EnterWorld(play);
        // The backpack comes first so later items can go into it; the boots and bow are worn.
        foreach (string name in new[] { "Backpack", "Leather Boots", "Short Bow" }) Taken(play, me, OnFloor(name).First());
        // The potions land in the first backpack slot.
        Taken(play, me, OnFloor("Health Potion").Single(i => i.QuantityToAdd == 3));
        float speed = Speed(play);

        // A slot's click opens its menu: a potion can be used, moved and dropped, not equipped.
        play.Do("click Slot(Clone)#1");
        // A potion's menu offers Use, Move and Drop but no Equip.
        string menu = play.Show();
        Assert.Contains("Use - Button [button \"Use\"]", menu);
        Assert.Contains("Move - Button [button \"Move\"]", menu);
        Assert.Contains("Drop - Button [button \"Drop\"]", menu);
        Assert.DoesNotContain("Equip - Button", menu);
        Assert.Equal(50, me.CharacterHealth.CurrentHealth);
        play.Do("click Use - Button");
        Assert.True(play.Until(() => me.CharacterHealth.CurrentHealth == 75, Wait));
        // The healed value must also reach the server's record.
        Assert.Equal(75, play.Server.Characters.First(c => c.Id == "C1").Health);
        Assert.True(play.Shows("Used Health Potion. Restored 25 health.", Wait));
        // The stack of 3 drops to 2 after one use.
        Assert.Equal("2", Label(BagSlots()[0]));

        // Unequip into the backpack and equip from it: the boots' speed goes and comes back.
        play.Do("click Feet - Slot");
        // On an equipped slot the Equip button reads Unequip.
        Assert.Contains("Equip - Button [button \"Unequip\"]", play.Show());
        play.Do("click Equip - Button");
        Assert.True(play.Until(() => Icon(BagSlots()[1]) == "LeatherBootsIcon" && Icon(GameObject.Find("Feet - Slot")) == null, Wait));
        Assert.True(play.Shows("Stored Leather Boots in your backpack.", Wait));
        // Unequipping the boots takes their 1 of speed away.
        Assert.Equal(speed - 1f, Speed(play));
        play.Do("click Slot(Clone)#2");
        play.Do("click Equip - Button");
        Assert.True(play.Until(() => Icon(GameObject.Find("Feet - Slot")) == "LeatherBootsIcon" && Icon(BagSlots()[1]) == null, Wait));
        Assert.Equal(speed, Speed(play));
        play.Do("click Weapon - Slot");
        play.Do("click Equip - Button");
        // The bow goes into slot 2, which the boots just left, and the attack loses its weapon.
        Assert.True(play.Until(() => Icon(BagSlots()[1]) == "ShortBowIcon" && me.CharacterAttack.Weapon == null, Wait));
        play.Do("click Slot(Clone)#2");
        play.Do("click Equip - Button");
        Assert.True(play.Until(() => me.CharacterAttack.Weapon?.Name == "Short Bow" && Icon(GameObject.Find("Weapon - Slot")) == "ShortBowIcon", Wait));

        // Move: the menu's Move, then the slot to move to.
        play.Do("click Slot(Clone)#1");
        // Move takes two clicks: the menu button, then the destination slot.
        play.Do("click Move - Button");
        Assert.True(play.Shows("Choose the slot to move the item to.", Wait));
        play.Do("click Slot(Clone)#3");
        Assert.True(play.Until(() => Icon(BagSlots()[2]) == "HealthPotionIcon" && Icon(BagSlots()[0]) == null, Wait));

        // Drop from the backpack and from the equipment: each lies on the floor at the player's feet.
        int before = OnFloor().Count;
        // Each drop must put the item at the player's feet and empty its slot.
        play.Do("click Slot(Clone)#3");
        play.Do("click Drop - Button");
        Assert.True(play.Until(() => OnFloor("Health Potion").Any(i => i.QuantityToAdd == 2 && Near(i, me)) && Icon(BagSlots()[2]) == null, Wait));
        play.Do("click Feet - Slot");
        play.Do("click Drop - Button");
        Assert.True(play.Until(() => OnFloor("Leather Boots").Any(i => Near(i, me)) && Icon(GameObject.Find("Feet - Slot")) == null, Wait));
        // Dropping the worn boots removes their speed again.
        Assert.Equal(speed - 1f, Speed(play));
        play.Do("click Backpack - Slot");
        play.Do("click Drop - Button");
        Assert.True(play.Until(() => OnFloor("Backpack").Any(i => Near(i, me)) && BagSlots().Count == 0, Wait));
        // Three drops: potions, boots and backpack.
        Assert.Equal(before + 3, OnFloor().Count);
        // The server's record must show the backpack slot empty as well.
        Assert.Null(play.Server.Characters.First(c => c.Id == "C1").Equipment[(int)EquipmentSlot.Backpack]);
    }

    [Fact]
    public void Another_player_nearby_is_seen_picking_up_and_dropping()
    {
        using var play = new Play();
        Character me = EnterWorld(play);
        using var other = RawPlayer.Enter(play, "bruno@renredor.test", "bruno-12345", "C3");
        // A notice shows only while no message does: the greeting goes first.
        Assert.True(play.Until(() => !play.Show().Contains("Welcome to Renredor"), Wait));
        // Sends the other player two units along x from this one.
        other.Move(me.transform.position + new Vector3(2f, 0f, 0f));
        Assert.True(play.Until(() => GameObject.Find("Player C3") is GameObject them && Vector3.Distance(them.transform.position, me.transform.position) < 2.5f, Wait));
        string boots = OnFloor("Leather Boots").First().GetComponent<ItemId>().GetItemId();
        // Sends a pick-up-and-equip request straight from the raw client, with both slot indices
        // -1.
        other.Send(new Net_ItemPickUpRequest { itemId = boots, ActionType = ActionType.PickUpAndEquipItem, CurrentItemSlotIndex = -1, NewItemSlotIndex = -1 });
        Assert.True(play.Shows("Corvin picked up a Leather Boots.", Wait));
        Assert.True(play.Until(() => OnFloor().All(i => i.GetComponent<ItemId>().GetItemId() != boots), Wait));
        // Drops what the other player wears on its feet.
        other.Send(new Net_ItemPickUpRequest { ActionType = ActionType.DropEquipped, CurrentItemSlotIndex = (int)EquipmentSlot.Feet, NewItemSlotIndex = -1 });
        Assert.True(play.Shows("Corvin dropped a Leather Boots.", Wait));
        // The dropped boots must lie within 1.5 of the other player's copy in this client.
        Assert.True(play.Until(() => OnFloor("Leather Boots").Any(i => Vector3.Distance(i.transform.position, GameObject.Find("Player C3").transform.position) < 1.5f), Wait));

        // The other way round: the server tells the other player what this one took.
        Taken(play, me, OnFloor("Backpack").First());
        // The raw client must hear this character's backpack pick-up.
        Assert.True(play.Until(() => other.Got<Net_OnItemPickUp>(p => p.CharacterId == "C1" && p.Item.Name == "Backpack"), Wait));
    }

    // ---- the player's steps ---------------------------------------------------------------------

    /// <summary>Logs the example's client in, picks the character and waits for it on the built island.</summary>
    private static Character EnterWorld(Play play, string characterId = "C1")
    {
        Character me = play.Stand(characterId);
        // Floor items arrive after entering, so the helper waits for at least one.
        Assert.True(play.Until(() => OnFloor().Count > 0, Wait));
        return me;
    }

    /// <summary>Holds the axes towards the spot until the player stands within reach of it.</summary>
    private static bool WalkTo(Play play, Character me, Vector3 to)
    {
        // Stops within 0.8 on the flat plane or after 30 seconds; the result tells which.
        bool there = play.Until(() =>
        {
            Vector3 d = to - me.transform.position;
            d.y = 0f;
            if (d.magnitude < 0.8f) return true;
            d = d.normalized;
            // Invariant culture keeps a dot for the decimal point in the command text.
            play.Do("axis Horizontal " + d.x.ToString(CultureInfo.InvariantCulture));
            play.Do("axis Vertical " + d.z.ToString(CultureInfo.InvariantCulture));
            return false;
        }, 30f);
        // The axes are reset either way, so the player stops.
        play.Do("axis Horizontal 0");
        play.Do("axis Vertical 0");
        return there;
    }

    /// <summary>Stands at the item (a shortcut for walking there) and clicks its pick-up button.</summary>
    private static void PickUp(Play play, Character me, ItemToAdd item)
    {
        // Moves the player straight onto the item, raised by OverTheGround, with no walking.
        me.transform.position = item.transform.position + Vector3.up * MovementHandler.OverTheGround;
        me.GetComponent<Rigidbody>().velocity = Vector3.zero;
        // Waits until the item's Interaction child is active before clicking.
        Assert.True(play.Until(() => item.transform.Find("Interaction").gameObject.activeSelf, Wait));
        play.Do("click Pick Up - Button");
    }

    private static void Taken(Play play, Character me, ItemToAdd item)
    {
        // Read beforehand so the failure message has the name after the object is gone.
        string name = item.InventoryItem.Name;
        PickUp(play, me, item);
        // Unity's == reports a destroyed item as null.
        Assert.True(play.Until(() => item == null, Wait), name + " is taken");
    }

    /// <summary>The message shows again (the log tells a new showing from one still on screen) and the item stays.</summary>
    private static void Refused(Play play, Character me, ItemToAdd item, string message)
    {
        // The log count and floor quantity before the attempt are the baselines.
        int shown = Host.Log.Count(l => l.Contains(message)), left = item.QuantityToAdd;
        PickUp(play, me, item);
        Assert.True(play.Until(() => Host.Log.Count(l => l.Contains(message)) > shown, Wait), message);
        Assert.Contains("\"" + message + "\"", play.Show());
        // A short wait so any late change to the item would show before the check.
        play.Do("wait 0.3");
        Assert.True(item != null && item.QuantityToAdd == left, message + ": the item stays on the floor");
    }

    // ---- what the player sees -------------------------------------------------------------------

    private static List<ItemToAdd> OnFloor(string name = null) => UnityEngine.Object.FindObjectsOfType<ItemToAdd>()
        .Where(i => name == null || i.InventoryItem?.Name == name).ToList();

    /// <summary>
    /// Only slots under a parent named ItemsParent, so the list is empty once the backpack is gone.
    /// </summary>
    private static List<GameObject> BagSlots() => UnityEngine.Object.FindObjectsOfType<InventorySlot>()
        .Where(s => s.transform.parent.name == "ItemsParent").Select(s => s.gameObject).ToList();

    private static string Icon(GameObject slot)
    {
        Image icon = slot.transform.Find("Icon").GetComponent<Image>();
        // A disabled image counts as an empty slot and gives null.
        return icon.enabled ? icon.sprite?.name : null;
    }

    private static string Label(GameObject slot) => slot.GetComponentInChildren<TMPro.TextMeshProUGUI>()?.text ?? "";

    /// <summary>The speed the stats window shows (it is opened first when shut).</summary>
    private static float Speed(Play play)
    {
        // Clicks only when the window is shut, since a second click would close it.
        if (!play.Show().Contains("Speed/Value - TMP")) play.Do("click Stats - Button");
        play.Do("wait 0.1");
        string line = play.Show().Split('\n').Single(l => l.StartsWith("Speed/Value - TMP"));
        // Takes the text between the quotes, so a line ending in "3" gives 3.
        return float.Parse(line.Split('"')[1], CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Within half a unit on x and z; height is ignored.
    /// </summary>
    private static bool Near(ItemToAdd item, Character me) =>
        Mathf.Abs(item.transform.position.x - me.transform.position.x) < 0.5f && Mathf.Abs(item.transform.position.z - me.transform.position.z) < 0.5f;

    private static string At(Position p) => F(p.X) + ", " + F(p.Y) + ", " + F(p.Z);
    /// <summary>
    /// Up to two decimals with a dot, so 2.5 gives "2.5" and 4 gives "4".
    /// </summary>
    private static string F(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);

}
