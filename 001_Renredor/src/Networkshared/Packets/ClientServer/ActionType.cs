/*
 * Numbers item actions explicitly from None at 0 to DropEquipped at 10, so zero is the default.
 */
namespace Networkshared.Packets.ClientServer
{
    public enum ActionType
    {
        None = 0,
        Inspect = 1,
        PickUp = 2,
        Use = 3,
        Equip = 4,
        Unequip = 5,
        Drop = 6,
        PickUpAndEquipItem = 7,
        PickUpAtOwnerContainer = 8,
        Move = 9,
        DropEquipped = 10
    }
}
