/*
 * Sends the scene's NPCs as a ushort count followed by each SceneNpcNetDto in order; the reader
 * sizes its array from that count before reading the entries.
 */
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnSceneNpcStatus : INetPacket
{
    public PacketType Type => PacketType.OnSceneNpcStatus;
    public SceneNpcNetDto[] SceneNpcList { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        var length = reader.GetUShort();
        SceneNpcList = new SceneNpcNetDto[length];

        // An empty list round-trips as count 0 and comes back as an empty array, not null.
        for (var i = 0; i < length; i++) SceneNpcList[i] = reader.Get<SceneNpcNetDto>();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        // The ushort count limits the list to 65535 NPCs; SceneNpcList must not be null.
        writer.Put((ushort)SceneNpcList.Length);

        for (var i = 0; i < SceneNpcList.Length; i++) writer.Put(SceneNpcList[i]);
    }
}
