using UnityEngine;
using LiteNetLib.Utils;

[CreateAssetMenu(fileName = "New ManaPotionItem", menuName = "Items/Potion/ManaPotionItem")]
public class ManaPotionItem : ItemPotion
{
    [Header("Information Mana Potion Item")]
    public int ManaAmount;

    /// <summary>
    /// ManaAmount follows the base fields; Deserialize reads it at the same position.
    /// </summary>
    public override void Serialize(NetDataWriter writer)
    {
        base.Serialize(writer);
        writer.Put(ManaAmount);
    }
    public override void Deserialize(NetDataReader reader)
    {
        base.Deserialize(reader);
        ManaAmount = reader.GetInt();
    }
}
