/*
 * Creature data kept as a ScriptableObject that can be sent over LiteNetLib. Serialize writes Id,
 * Name, Description and Gender as strings in that order, and Deserialize reads them back in the
 * same order. Both sides must keep that order. Subclasses override both methods and append their
 * own fields after calling the base.
 */
using Renredor.Client.Data;
using LiteNetLib.Utils;
using UnityEngine;

public class Creature : ScriptableObject
{
    // Propiedades de la criatura
    public string Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string Gender { get; set; }

    // Constructor
    public Creature() { }

    public Creature(string id, string name, string description, Health health, string gender)
    {
        Id = id;
        Name = name;
        Description = description;
        Gender = gender;
    }

    public virtual void Serialize(NetDataWriter writer)
    {
        writer.Put(Id);
        writer.Put(Name);
        writer.Put(Description);
        writer.Put(Gender);
    }

    public virtual void Deserialize(NetDataReader reader)
    {
        Id = reader.GetString();
        Name = reader.GetString();
        Description = reader.GetString();
        Gender = reader.GetString();
    }
}
