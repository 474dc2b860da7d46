/*
 * Writes and reads one NPC in the scene: id, NPC id, three position floats, three rotation floats,
 * the animation type by name, then the Npc's own fields, read back in that same order.
 */
using System;
using Renredor.Client.Data;
using LiteNetLib.Utils;
using NetworkShared.Packets.ServerClient;

namespace Networkshared.Packets.ServerClient;

/// <summary>
/// The NPC twin of SceneCreatureNetDto. Npc has no subclasses, so no type name is sent, and its
/// health travels inside Npc's own fields.
/// </summary>
public struct SceneNpcNetDto : INetSerializable
{
    public string Id { get; set; }
    public string NpcId { get; set; }
    public Position Position { get; set; }
    public Rotation Rotation { get; set; }
    public AnimationType AnimationType { get; set; }
    public Npc Npc { get; set; }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put(Id);
        writer.Put(NpcId);
        writer.Put(Position.X);
        writer.Put(Position.Y);
        writer.Put(Position.Z);
        writer.Put(Rotation.X);
        writer.Put(Rotation.Y);
        writer.Put(Rotation.Z);
        // Sent as the enum's name; Enum.Parse on the reading side throws for a name it doesn't
        // know.
        writer.Put(AnimationType.ToString());
        // Npc must be set before Serialize is called.
        Npc.Serialize(writer);
    }

    public void Deserialize(NetDataReader reader)
    {
        Id = reader.GetString();
        NpcId = reader.GetString();
        Position = new Position(reader.GetFloat(), reader.GetFloat(), reader.GetFloat());
        Rotation = new Rotation
        {
            X = reader.GetFloat(),
            Y = reader.GetFloat(),
            Z = reader.GetFloat()
        };
        AnimationType = (AnimationType)Enum.Parse(typeof(AnimationType), reader.GetString());
        // A fresh Npc is made before reading, so no earlier value carries over into the new one.
        Npc = new Npc();
        Npc.Deserialize(reader);
    }
}
