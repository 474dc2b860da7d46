/*
 * Sends map metadata: a palette fingerprint, a chunk count and exactly six bound ints.
 */
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnMapInfo : INetPacket
{
    public PacketType Type => PacketType.OnMapInfo;
    public int PaletteFingerprint { get; set; }
    public int Chunks { get; set; }
    public int[] Bounds { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        PaletteFingerprint = reader.GetInt();
        Chunks = reader.GetInt();
        // Always reads six ints, so the receiver's Bounds has length six whatever the sender held.
        Bounds = new int[6];
        for (var i = 0; i < Bounds.Length; i++)
            Bounds[i] = reader.GetInt();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(PaletteFingerprint);
        writer.Put(Chunks);
        for (var i = 0; i < 6; i++)
            writer.Put(Bounds != null && i < Bounds.Length ? Bounds[i] : 0);
    }
}
