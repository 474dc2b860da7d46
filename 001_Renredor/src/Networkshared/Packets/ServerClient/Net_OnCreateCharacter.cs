/*
 * Replies to character creation with a player id, a success flag and a message, written and read
 * in that order after the type byte. The layout matches the account creation reply except for the
 * type byte.
 */
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnCreateCharacter: INetPacket
{
    public PacketType Type => PacketType.OnCreateCharacter;
    public string PlayerId { get; set; }
    public bool Success { get; set; }
    public string Message { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        PlayerId = reader.GetString();
        Success = reader.GetBool();
        Message = reader.GetString();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(PlayerId);
        writer.Put(Success);
        writer.Put(Message);
    }
}
