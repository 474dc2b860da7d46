/// <summary>
/// Shared enumerations for animation states, damage sources and types, entity kinds, equipment
/// slots, interaction kinds, tweened properties, potion kinds, character kinds and weapon kinds.
/// Most pin explicit numbers, so reordering their members keeps each value.
/// </summary>
public enum AnimationType
{
    Idle = 0,
    Walking = 1,
    Death = 2,
}

/// <summary>
/// DamageSource, LeanProp and TypeCharacter leave their values implicit, so they count up from zero
/// in declaration order, and inserting a member shifts the numbers of every member after it.
/// </summary>
public enum DamageSource { Player, Monster, Environment }

public enum DamageType
{
    Normal = 0,
    Fuego = 1,
    Electrico = 2,
    Veneno = 3,
    Explosivo = 4
}
public enum EntityType
{
    None = 0,
    Character = 1,
    Npc = 2,
    Creature = 3,
    Item = 4,
    Pet = 5
}
public enum EquipmentSlot
{
    Amulet = 0,
    Head = 1,
    Backpack = 2,
    Weapon = 3,
    Chest = 4,
    Shield = 5,
    Ring = 6,
    Legs = 7,
    Quiver = 8,
    Feet = 9
}

public enum InteractionType
{
    Click = 0,
    Use = 1,
    Equip = 2,
    Unequip = 3,
    Remove = 4,
    Drop = 5,
    ClickSet = 6
}

public enum LeanProp{
    position,
    localPosition,
    x,
    y,
    z,
    localX,
    localY,
    localZ,
    scale,
    color
}

public enum PotionType
{
    Health = 0,
    Mana = 1,
    Experience = 2
}
public enum TypeCharacter
{
    Character,
    IA
}
public enum WeaponType
{
    Melee = 0,
    Range = 1,
    Mage = 2,
}
