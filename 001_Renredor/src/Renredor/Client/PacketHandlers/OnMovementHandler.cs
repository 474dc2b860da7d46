/*
 * Relays movement packets, cast to Net_OnMovement, through the static OnMovement event without
 * logging, so the console stays quiet however often movement arrives.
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
    [HandlerRegister(PacketType.OnMovement)]
    public class OnMovementHandler : IPacketHandler
    {
        public static event Action<Net_OnMovement> OnMovement;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Net_OnMovement request = (Net_OnMovement)iNetPacket;
            OnMovement?.Invoke(request);
        }
    }
}
