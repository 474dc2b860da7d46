/*
 * Answers a character selection with the character id, a success flag and a message. Deserialize
 * also accepts a packet that ends right after the id.
 */
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnCharacterSelection : INetPacket
{
    public PacketType Type => PacketType.CharacterSelectionResponse;
    public string CharacterId { get; set; }
    public bool Success { get; set; }
    public string Message { get; set; }

    // ReSharper disable once UseDeconstructionOnParameter
    public void Deserialize(NetDataReader reader)
    {
        CharacterId = reader.GetString();
        Success = true;
        Message = string.Empty;

        // When no bytes are left after the id, the result defaults to success with an empty
        // message. Serialize always writes both fields, so this branch only matters for shorter
        // packets.
        if (reader.AvailableBytes <= 0) return;

        Success = reader.GetBool();
        Message = reader.GetString();
    }

    // ReSharper disable once UseDeconstructionOnParameter
    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(CharacterId);
        writer.Put(Success);
        writer.Put(Message);
    }
}
