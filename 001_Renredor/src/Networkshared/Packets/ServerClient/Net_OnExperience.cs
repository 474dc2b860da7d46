/*
 * Sends a player id and four experience ints: current, total, level and the amount required for
 * the next level.
 */
using Renredor.Client.Data;
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnExperience: INetPacket
{
    public PacketType Type => PacketType.OnExperience;
    public string PlayerId { get; set; }
    public Experience Experience { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        PlayerId = reader.GetString();
        // Arguments are evaluated left to right, so the reads line up with the Serialize order
        // only if the Experience constructor takes the same order.
        Experience = new Experience(reader.GetInt(), reader.GetInt(), reader.GetInt(), reader.GetInt());
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(PlayerId);
        writer.Put(Experience.CurrentExperience);
        writer.Put(Experience.TotalExperience);
        writer.Put(Experience.Level);
        writer.Put(Experience.ExperienceRequiredForNextLevel);
    }
}
