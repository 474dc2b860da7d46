// Part of the game server's stand-in: what a character wears. The worn backpack's stack holds the
// backpack's slots, so they go wherever the backpack goes.
using System;

namespace Renredor.Servidor
{
    public sealed partial class CharacterRecord
    {
        /// <summary>One stack or null per EquipmentSlot, by its number.</summary>
        public readonly ItemStack[] Equipment = new ItemStack[Enum.GetNames(typeof(EquipmentSlot)).Length];
    }

    /// <summary>Some of one item: on the floor, worn, or in a container's slot.</summary>
    public sealed class ItemStack
    {
        public ItemSettings Item;
        public int Quantity;
        /// <summary>A container's slots (null: empty), kept with the container.</summary>
        public ItemStack[] Contents;

        public ItemStack(ItemSettings item, int quantity, ItemStack[] contents = null)
        {
            Item = item;
            Quantity = quantity;
            Contents = contents ?? (item.Type == nameof(ContainerItem) ? new ItemStack[item.Slots] : null);
        }

        /// <summary>How many fit in one stack: containers and non-stackables one.</summary>
        public static int Max(ItemSettings item) => item.Acumulable && item.Type != nameof(ContainerItem) ? Math.Max(item.MaxAcumulable, 1) : 1;
    }
}
