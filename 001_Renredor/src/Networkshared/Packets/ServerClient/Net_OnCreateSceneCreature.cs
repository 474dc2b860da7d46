/*
 * Sends a single scene creature after the type byte. It uses the SceneCreatureNetDto layout: ids,
 * position, rotation, health, animation, then a named creature body.
 */
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnCreateSceneCreature: INetPacket
{
    public PacketType Type => PacketType.OnCreateSceneCreature;
    public SceneCreatureNetDto SceneCreature { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        SceneCreature = new SceneCreatureNetDto();
        // reader.Get builds a new DTO and runs its Deserialize.
        SceneCreature = reader.Get<SceneCreatureNetDto>();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(SceneCreature);
    }
}
