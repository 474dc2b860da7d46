/*
 * Hands each map-chunk packet, cast to Net_OnMapChunk, directly to the static OnMapChunk event;
 * with no subscriber the chunk is dropped.
 */
using System;
using Networkshared.Extensions;
using NetworkShared;
using NetworkShared.Attributes;
using Networkshared.Packets.ServerClient;

namespace Renredor.Client.PacketHandlers
{
    [HandlerRegister(PacketType.OnMapChunk)]
    public class OnMapChunkHandler : IPacketHandler
    {
        public static event Action<Net_OnMapChunk> OnMapChunk;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            OnMapChunk?.Invoke((Net_OnMapChunk)iNetPacket);
        }
    }
}
