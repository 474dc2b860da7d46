/*
 * Sends one map chunk as a long key and a length-prefixed byte array.
 */
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnMapChunk : INetPacket
{
    public PacketType Type => PacketType.OnMapChunk;
    public long Key { get; set; }
    public byte[] Data { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        Key = reader.GetLong();
        Data = reader.GetBytesWithLength();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(Key);
        // A null Data is sent as an empty array, so the receiver reads back a zero-length array.
        writer.PutBytesWithLength(Data ?? System.Array.Empty<byte>());
    }
}
