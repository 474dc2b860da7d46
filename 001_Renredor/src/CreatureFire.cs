/*
 * Fire variant of the creature that adds a damage amount to the network form: DamageAmount is
 * written as an int after the base fields and read back from the same position.
 */
using LiteNetLib.Utils;
using UnityEngine;

public class CreatureFire : Creature
{
    [Header("Information Creature Fire")]
    public int DamageAmount;

    public override void Serialize(NetDataWriter writer)
    {
        base.Serialize(writer);
        writer.Put(DamageAmount);
     
    }

    public override void Deserialize(NetDataReader reader)
    {
        base.Deserialize(reader);
        DamageAmount = reader.GetInt();
       
    }

}
