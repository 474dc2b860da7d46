/*
 * Sends a ushort-counted list of SceneItemNetDto entries after the type byte. Each entry's layout
 * is defined by that DTO's own Serialize and Deserialize.
 */
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnSceneItemStatus : INetPacket
{
    public PacketType Type => PacketType.OnSceneItemStatus;

    public SceneItemNetDto[] ItemList { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        var length = reader.GetUShort();
        ItemList = new SceneItemNetDto[length];

        for (var i = 0; i < length; i++) ItemList[i] = reader.Get<SceneItemNetDto>();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        // Lengths above 65535 wrap on the ushort cast.
        writer.Put((ushort)ItemList.Length);

        for (var i = 0; i < ItemList.Length; i++) writer.Put(ItemList[i]);
    }
}
