/*
 * Hands each map-info packet, cast to Net_OnMapInfo, directly to the static OnMapInfo event, with
 * no logging and no stored state.
 */
using System;
using Networkshared.Extensions;
using NetworkShared;
using NetworkShared.Attributes;
using Networkshared.Packets.ServerClient;

namespace Renredor.Client.PacketHandlers
{
    [HandlerRegister(PacketType.OnMapInfo)]
    public class OnMapInfoHandler : IPacketHandler
    {
        public static event Action<Net_OnMapInfo> OnMapInfo;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            OnMapInfo?.Invoke((Net_OnMapInfo)iNetPacket);
        }
    }
}
