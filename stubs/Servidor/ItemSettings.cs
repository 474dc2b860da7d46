// Part of the game server stand-in's settings (the real server can't be had here): its items.
using System.Collections.Generic;

namespace Renredor.Servidor
{
    public sealed partial class Settings
    {
        public ItemsSettings Items { get; set; } = new ItemsSettings();
    }

    public sealed class ItemsSettings
    {
        /// <summary>What lies on the floor when the server starts.</summary>
        public List<FloorItemSettings> Floor { get; set; } = new List<FloorItemSettings>();
        /// <summary>The old item list (Net_OnItemStatus).</summary>
        public List<WorldItemSettings> World { get; set; } = new List<WorldItemSettings>();
    }

    /// <summary>
    /// An item as the client's classes hold it. Type is the class name (the wire tag); stackable
    /// items of one kind share their Id, any other item has an Id of its own.
    /// </summary>
    public class ItemSettings
    {
        public string Id { get; set; }
        public string Type { get; set; } = "Item";
        public string ItemCode { get; set; }
        public string Name { get; set; }
        /// <summary>A Resources path (a sprite's name).</summary>
        public string Icon { get; set; }
        public string Description { get; set; }
        public bool Consumable { get; set; }
        public bool Acumulable { get; set; }
        public int MaxAcumulable { get; set; } = 1;
        /// <summary>Equipment: its EquipmentSlot's name and modifiers.</summary>
        public string Slot { get; set; }
        public int ArmorModifier { get; set; }
        public int DamageModifier { get; set; }
        public int Speed { get; set; }
        public int HealthAmount { get; set; }
        public int ManaAmount { get; set; }
        public int Damage { get; set; }
        public string WeaponType { get; set; } = "Melee";
        /// <summary>A Resources path (a projectile prefab's name).</summary>
        public string Projectile { get; set; }
        public int ManaRequired { get; set; }
        public float Range { get; set; }
        /// <summary>A container's slots.</summary>
        public int Slots { get; set; }
    }

    /// <summary>A stack on the floor, X and Z columns away from the island's middle (where players appear).</summary>
    public sealed class FloorItemSettings : ItemSettings
    {
        public int Quantity { get; set; } = 1;
        public int X { get; set; }
        public int Z { get; set; }
    }

    /// <summary>An entry of the old item list, placed as floor items are.</summary>
    public sealed class WorldItemSettings
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int X { get; set; }
        public int Z { get; set; }
    }
}
