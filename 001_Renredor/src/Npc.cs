/*
 * Holds an NPC's id, name, description, health and gender, and writes or reads them with
 * LiteNetLib's NetDataWriter and NetDataReader.
 */
using System;
using Renredor.Client.Data;
using LiteNetLib.Utils;
using Networkshared.Packets.ClientServer;
using Object = UnityEngine.Object;

/// <summary>
/// Criatura/NPC.
/// </summary>
public class Npc : UnityEngine.ScriptableObject
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public Health Health { get; set; }
    public string Gender { get; set; }

    public Npc()
    { }

    public Npc(string id, string name, string description, Health health)
    {
        Id = id;
        Name = name;
        Description = description;
        Health = health;
        Gender = Gender;
    }

    public virtual void Serialize(NetDataWriter writer)
    {
        writer.Put(Id);
        writer.Put(Name);
        writer.Put(Description);
        // Health must be set here; current then max are written, and Deserialize reads the same
        // fields in the same order, so the two methods must change together.
        writer.Put(Health.CurrentHealth);
        writer.Put(Health.MaxHealth);
        writer.Put(Gender);
    }

    public virtual void Deserialize(NetDataReader reader)
    {
        Id = reader.GetString();
        Name = reader.GetString();
        Description = reader.GetString();
        Health = new Health(reader.GetInt(), reader.GetInt());
        Gender = reader.GetString();
    }
}
