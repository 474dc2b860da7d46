/*
 * Receives an animation packet, casts it to Net_OnAnimation and raises a static event so any
 * subscribed client code can react to character animations; with no subscribers the packet is
 * dropped.
 */
using System;
using Renredor.Mundo;
using LiteNetLib;
using LiteNetLib.Utils;
using NetworkShared;
using NetworkShared.Attributes;
using Networkshared.Packets.ServerClient;
using Renredor.Client.Data;
using Networkshared.Extensions;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Renredor.Client.PacketHandlers
{
    [HandlerRegister(PacketType.OnAnimation)]
    public class OnAnimationHandler : IPacketHandler
    {
        public static event Action<Net_OnAnimation> OnCharacterAnimation;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Net_OnAnimation request = (Net_OnAnimation)iNetPacket;
            OnCharacterAnimation?.Invoke(request);
        }
    }
}
