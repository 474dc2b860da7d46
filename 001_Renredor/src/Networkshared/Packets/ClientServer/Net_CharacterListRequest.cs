/*
 * Asks for one account's characters. The account id is the only field; it is written after the
 * type byte and read back the same way.
 */
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ClientServer;

public struct Net_CharacterListRequest : INetPacket
{
    public PacketType Type => PacketType.CharacterListRequest;
    public string AccountId { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        AccountId = reader.GetString();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(AccountId);
    }
}
