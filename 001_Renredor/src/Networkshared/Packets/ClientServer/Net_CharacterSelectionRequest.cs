/*
 * Requests play as one character. Its id is the only field, written after the type byte;
 * Deserialize reads just that string, without the type byte.
 */
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ClientServer;

public struct Net_CharacterSelectionRequest : INetPacket
{
    public PacketType Type => PacketType.CharacterSelectionRequest;
    public string CharacterId { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        CharacterId = reader.GetString();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        // A null id goes out as an empty string.
        writer.Put(CharacterId);
    }
}
