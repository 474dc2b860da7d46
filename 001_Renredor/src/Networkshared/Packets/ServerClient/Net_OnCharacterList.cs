/*
 * Sends a list of character summaries as a ushort count followed by each entry. CharacterNetDto
 * writes and reads each entry's id, name, gender and online flag in that order.
 */
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnCharacterList : INetPacket
{
    public PacketType Type => PacketType.CharacterListResponse;
    public CharacterNetDto[] CharacterList { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        // An empty list sends a count of zero and reads back as an empty array, not null.
        var length = reader.GetUShort();
        CharacterList = new CharacterNetDto[length];

        for (var i = 0; i < length; i++) CharacterList[i] = reader.Get<CharacterNetDto>();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        // The length is cast to ushort, so a list longer than 65535 would wrap and the count would
        // no longer match the entries written.
        writer.Put((ushort)CharacterList.Length);

        for (var i = 0; i < CharacterList.Length; i++) writer.Put(CharacterList[i]);
    }
}

public struct CharacterNetDto : INetSerializable
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Gender { get; set; }
    public bool IsOnline { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        Id = reader.GetString();
        Name = reader.GetString();
        Gender = reader.GetString();
        IsOnline = reader.GetBool();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put(Id);
        writer.Put(Name);
        writer.Put(Gender);
        writer.Put(IsOnline);
    }
}
