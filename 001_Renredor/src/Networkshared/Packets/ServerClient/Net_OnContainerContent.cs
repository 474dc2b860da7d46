/*
 * Wraps one ContainerItem after the type byte and leaves its layout entirely to ContainerItem's
 * own Serialize and Deserialize.
 */
using LiteNetLib.Utils;
using NetworkShared;
using Networkshared.Packets.ClientServer;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnContainerContent : INetPacket
{
    public PacketType Type => PacketType.OnContainerContent;
    public ContainerItem Container { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        Container = new ContainerItem();
        Container.Deserialize(reader);
    }
    
    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        // No type name precedes the container, so it is always read back as a ContainerItem.
        Container.Serialize(writer);
    }
}
