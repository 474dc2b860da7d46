/*
 * Relays item-status updates for the scene, cast to Net_OnSceneItemStatus, through the static
 * OnSceneItemStatus event, with no logging or stored state.
 */
using System;
using NetworkShared;
using NetworkShared.Attributes;
using Networkshared.Packets.ServerClient;
using Networkshared.Extensions;

namespace Renredor.Client.PacketHandlers
{
    [HandlerRegister(PacketType.OnSceneItemStatus)]
    public class OnSceneItemStatusHandler : IPacketHandler
    {
        public static event Action<Net_OnSceneItemStatus> OnSceneItemStatus;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Net_OnSceneItemStatus response = (Net_OnSceneItemStatus)iNetPacket;
            OnSceneItemStatus?.Invoke(response);
        }
    }
}
