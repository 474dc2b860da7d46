/*
 * Sends a single scene NPC after the type byte. Its field layout comes entirely from
 * SceneNpcNetDto's own Serialize and Deserialize, which writer.Put and reader.Get call.
 */
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnCreateSceneNpc: INetPacket
{
    public PacketType Type => PacketType.OnCreateSceneNpc;
    public SceneNpcNetDto SceneNpc { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        SceneNpc = new SceneNpcNetDto();
        SceneNpc = reader.Get<SceneNpcNetDto>();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(SceneNpc);
    }
}
