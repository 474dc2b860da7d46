/*
 * Relays rotation packets, cast to Net_OnRotation, through the static OnRotation event without
 * logging; the packet is passed on unchanged.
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
    [HandlerRegister(PacketType.OnRotation)]
    public class OnRotationHandler : IPacketHandler
    {
        public static event Action<Net_OnRotation> OnRotation;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Net_OnRotation request = (Net_OnRotation)iNetPacket;
            OnRotation?.Invoke(request);
        }
    }
}
