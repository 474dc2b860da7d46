/*
 * Sends a list of scene creatures prefixed by a ushort count. Each SceneCreatureNetDto writes its
 * two ids, position and rotation as three floats each, current and max health, the animation type
 * as enum name text, then the creature's runtime class name and the creature's own fields.
 * Deserialize reads in the same order and uses the class name to pick the creature class before
 * the creature reads its body.
 */
using Renredor.Client.Data;
using LiteNetLib.Utils;
using NetworkShared;
using NetworkShared.Packets.ServerClient;
using System;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnSceneCreatureStatus : INetPacket
{
    public PacketType Type => PacketType.OnSceneCreatureStatus;
    public SceneCreatureNetDto[] SceneCreatureList { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        var length = reader.GetUShort();
        SceneCreatureList = new SceneCreatureNetDto[length];

        for (var i = 0; i < length; i++) SceneCreatureList[i] = reader.Get<SceneCreatureNetDto>();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        // The ushort cast wraps lists over 65535 entries.
        writer.Put((ushort)SceneCreatureList.Length);

        for (var i = 0; i < SceneCreatureList.Length; i++) writer.Put(SceneCreatureList[i]);
    }
}

public struct SceneCreatureNetDto: INetSerializable
{
    public string Id { get; set; }
    public string CreatureId { get; set; }
    public Position Position { get; set; }
    public Rotation Rotation { get; set; }
    public Health Health { get; set; }
    public AnimationType AnimationType { get; set; }
    public Creature Creature { get; set; }

    /// <summary>
    /// Serialize appears before Deserialize here, but the field order in the two methods must still
    /// mirror each other exactly.
    /// </summary>
    public void Serialize(NetDataWriter writer)
    {
        writer.Put(Id);
        writer.Put(CreatureId);
        writer.Put(Position.X);
        writer.Put(Position.Y);
        writer.Put(Position.Z);
        writer.Put(Rotation.X);
        writer.Put(Rotation.Y);
        writer.Put(Rotation.Z);
        writer.Put(Health.CurrentHealth);
        writer.Put(Health.MaxHealth);
        writer.Put(AnimationType.ToString());
        writer.Put(Creature.GetType().Name);
        Creature.Serialize(writer);
    }

    public void Deserialize(NetDataReader reader)
    {
        Id = reader.GetString();
        CreatureId = reader.GetString();
        Position = new Position(reader.GetFloat(), reader.GetFloat(), reader.GetFloat());
        Rotation = new Rotation
        {
            X = reader.GetFloat(),
            Y = reader.GetFloat(),
            Z = reader.GetFloat()
        };
        Health = new Health(reader.GetInt(), reader.GetInt());
        // Enum.Parse throws on an animation name the enum lacks, and that exception ends reading
        // of the whole list.
        AnimationType = (AnimationType)Enum.Parse(typeof(AnimationType), reader.GetString());

        var type = reader.GetString();
        // Only CreatureFire is recognised. Any other name, including other subclasses, becomes a
        // base Creature that reads the base layout.
        if (type == "CreatureFire")
            Creature = new CreatureFire();
        else
            Creature = new Creature();
        Creature.Deserialize(reader);
    }
}
