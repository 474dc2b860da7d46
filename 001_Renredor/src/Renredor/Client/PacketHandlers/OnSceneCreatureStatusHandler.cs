/*
 * Relays creature-status updates, cast to Net_OnSceneCreatureStatus, to subscribers of the static
 * OnSceneCreatureStatus event, with no logging and no state kept.
 */
using System;
using NetworkShared;
using NetworkShared.Attributes;
using Networkshared.Packets.ServerClient;
using Networkshared.Extensions;

namespace Renredor.Client.PacketHandlers
{
    [HandlerRegister(PacketType.OnSceneCreatureStatus)]
    public class OnSceneCreatureStatusHandler : IPacketHandler
    {
        public static event Action<Net_OnSceneCreatureStatus> OnSceneCreatureStatus;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Net_OnSceneCreatureStatus response = (Net_OnSceneCreatureStatus)iNetPacket;
            OnSceneCreatureStatus?.Invoke(response);
        }
    }
}
