/*
 * Sends a lone position as three floats (X, Y, Z) after the type byte. No entity id or type
 * travels with it.
 */
using LiteNetLib.Utils;
using NetworkShared;
using NetworkShared.Packets.ServerClient;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnPositionCorrection : INetPacket
{
    public PacketType Type => PacketType.OnPositionCorrection;
    public Position Position { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        // The three floats are read left to right into the constructor, matching the write order.
        Position = new Position(reader.GetFloat(), reader.GetFloat(), reader.GetFloat());
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(Position.X);
        writer.Put(Position.Y);
        writer.Put(Position.Z);
    }
}
