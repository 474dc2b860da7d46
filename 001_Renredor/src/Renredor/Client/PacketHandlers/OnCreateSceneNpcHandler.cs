/*
 * Relays NPC-spawn packets as Net_OnCreateSceneNpc through the static OnCreateSceneNpc event,
 * leaving all scene work to subscribers; no state is kept here.
 */
using System;
using LiteNetLib.Utils;
using NetworkShared;
using NetworkShared.Attributes;
using Networkshared.Packets.ServerClient;
using Networkshared.Extensions;
using UnityEngine;

namespace Renredor.Client.PacketHandlers
{
    [HandlerRegister(PacketType.OnCreateSceneNpc)]
    public class OnCreateSceneNpcHandler : IPacketHandler
    {
        public static event Action<Net_OnCreateSceneNpc> OnCreateSceneNpc;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Net_OnCreateSceneNpc response = (Net_OnCreateSceneNpc)iNetPacket;
            OnCreateSceneNpc?.Invoke(response);
        }
    }
}
