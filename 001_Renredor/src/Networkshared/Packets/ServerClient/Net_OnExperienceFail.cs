/*
 * Reports a failed experience update with a player id, an experience value and an error message.
 * Unlike every other packet here, it is a class rather than a struct.
 */
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public class Net_OnExperienceFail: INetPacket
{
    public PacketType Type => PacketType.OnExperienceFail;
    public string PlayerId { get; set; }
    /// <summary>
    /// Sent as a two-byte ushort, so values are limited to 0 through 65535.
    /// </summary>
    public ushort PlayerExperience { get; set; }
    public string ErrorMessage { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        PlayerId = reader.GetString();
        PlayerExperience = reader.GetUShort();
        ErrorMessage = reader.GetString();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(PlayerId);
        writer.Put(PlayerExperience);
        writer.Put(ErrorMessage);
    }
}
