/*
 * Reports a character's attribute name with its experience figures. The fields are the character
 * id, the attribute, then four ints for current experience, total experience, level and experience
 * required for the next level.
 */
using Renredor.Client.Data;
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnCharacterAttribute : INetPacket
{
    public PacketType Type => PacketType.OnCharacterAttribute;
    public string CharacterId { get; set; }
    public string Attribute { get; set; }
    public Experience Experience { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        CharacterId = reader.GetString();
        Attribute = reader.GetString();
        // The four GetInt calls run left to right, so the Experience constructor must take its
        // arguments in the order Serialize writes them.
        Experience = new Experience(reader.GetInt(), reader.GetInt(), reader.GetInt(), reader.GetInt());
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(CharacterId);
        writer.Put(Attribute);
        writer.Put(Experience.CurrentExperience);
        writer.Put(Experience.TotalExperience);
        writer.Put(Experience.Level);
        writer.Put(Experience.ExperienceRequiredForNextLevel);
    }
}
