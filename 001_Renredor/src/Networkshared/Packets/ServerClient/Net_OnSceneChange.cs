/*
 * Sends a scene name after the type byte. Deserialize reads only the name, so the type byte must
 * already have been consumed.
 */
using System;
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnSceneChange: INetPacket
{
    public PacketType Type => PacketType.OnSceneChange;
    public string SceneName { get; set; }

    public void Deserialize(NetDataReader reader)
    {
         SceneName = reader.GetString();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(SceneName);
    }
}
