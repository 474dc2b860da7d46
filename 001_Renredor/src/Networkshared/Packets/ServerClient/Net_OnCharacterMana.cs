/*
 * Sends a character id with current and max mana after the type byte.
 */
using Renredor.Client.Data;
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnCharacterMana : INetPacket
{
    public PacketType Type => PacketType.OnMana;
    public string CharacterId { get; set; }
    public Mana Mana { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        CharacterId = reader.GetString();
        // The first int read is current mana and the second max mana, matching the write order in
        // Serialize.
        Mana = new Mana(reader.GetInt(), reader.GetInt());
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(CharacterId);
        writer.Put(Mana.CurrentMana);
        writer.Put(Mana.MaxMana);
    }
}
