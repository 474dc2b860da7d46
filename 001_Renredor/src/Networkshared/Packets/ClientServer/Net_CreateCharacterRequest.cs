/*
 * Character creation request: the name and gender as strings, then four color indices in skin,
 * hair, second hair and eye order. Each index is one byte and must fit 0 to 255, although
 * CharacterAppearancePanel exposes its picks as ints and has a single hair pick for both hair
 * groups.
 */
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ClientServer;

public struct Net_CreateCharacterRequest : INetPacket
{
    public PacketType Type => PacketType.CreateCharacterRequest;
    public string Username { get; set; }
    public string Gender { get; set; }
    public byte SkinColor { get; set; }
    public byte HairColor { get; set; }
    public byte HairColor2 { get; set; }
    public byte EyeColor { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        Username = reader.GetString();
        Gender = reader.GetString();
        SkinColor = reader.GetByte();
        HairColor = reader.GetByte();
        HairColor2 = reader.GetByte();
        EyeColor = reader.GetByte();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(Username);
        writer.Put(Gender);
        writer.Put(SkinColor);
        writer.Put(HairColor);
        writer.Put(HairColor2);
        writer.Put(EyeColor);
    }
}
