/*
 * Relays entity-removal packets, cast to Net_OnDeleteSceneEntity, to subscribers of the static
 * OnDeleteSceneEntity event; removing anything from the scene is left to those subscribers.
 */
using System;
using NetworkShared;
using NetworkShared.Attributes;
using Networkshared.Packets.ServerClient;
using Networkshared.Extensions;

namespace Renredor.Client.PacketHandlers
{
    [HandlerRegister(PacketType.OnDeleteSceneEntity)]
    public class OnDeleteSceneEntityHandler : IPacketHandler
    {
        public static event Action<Net_OnDeleteSceneEntity> OnDeleteSceneEntity;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Net_OnDeleteSceneEntity response = (Net_OnDeleteSceneEntity)iNetPacket;
            OnDeleteSceneEntity?.Invoke(response);
        }
    }
}
