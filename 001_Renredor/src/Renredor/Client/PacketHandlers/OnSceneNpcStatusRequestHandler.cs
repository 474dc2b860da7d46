/*
 * Relays NPC-status packets, cast to Net_OnSceneNpcStatus, through the static OnSceneNpcStatus
 * event; the class is registered for the OnSceneNpcStatus packet type.
 */
using System;
using NetworkShared;
using NetworkShared.Attributes;
using Networkshared.Packets.ServerClient;
using Networkshared.Extensions;

namespace Renredor.Client.PacketHandlers
{
    [HandlerRegister(PacketType.OnSceneNpcStatus)]
    public class OnSceneNpcStatusRequestHandler : IPacketHandler
    {
        public static event Action<Net_OnSceneNpcStatus> OnSceneNpcStatus;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Net_OnSceneNpcStatus response = (Net_OnSceneNpcStatus)iNetPacket;
            OnSceneNpcStatus?.Invoke(response);
        }
    }
}
