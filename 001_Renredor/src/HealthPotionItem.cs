using UnityEngine;
using LiteNetLib.Utils;

[CreateAssetMenu(fileName = "New HealthPotionItem", menuName = "Items/Potion/HealthPotionItem")]
public class HealthPotionItem : ItemPotion
{
    [Header("Information Health Potion Item")]
    public int HealthAmount;

    /// <summary>
    /// HealthAmount follows the base fields; Deserialize reads it at the same position.
    /// </summary>
    public override void Serialize(NetDataWriter writer)
    {
        base.Serialize(writer);
        writer.Put(HealthAmount);
    }
    public override void Deserialize(NetDataReader reader)
    {
        base.Deserialize(reader);
        HealthAmount = reader.GetInt();
    }
}
