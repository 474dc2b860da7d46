/*
 * Carries an Experience as four 32-bit ints after the type byte. Any change to the member order in
 * Serialize must be made in the constructor call in Deserialize as well, or each later value lands
 * in the wrong member.
 */
using Renredor.Client.Data;
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ClientServer;

public struct Net_ExperienceRequest : INetPacket
{
    public PacketType Type => PacketType.ExperienceRequest;
    public Experience Experience { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        // Read left to right as written: current, total, level, required for the next level.
        Experience = new Experience(reader.GetInt(), reader.GetInt(), reader.GetInt(), reader.GetInt());
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(Experience.CurrentExperience);
        writer.Put(Experience.TotalExperience);
        writer.Put(Experience.Level);
        writer.Put(Experience.ExperienceRequiredForNextLevel);
    }
}
