/*
 * Logs each damage packet, casts it to Net_OnDamage and raises the static OnDamage event, so
 * client code that shows damage subscribes to the event rather than to a handler instance.
 */
using System;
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
    [HandlerRegister(PacketType.OnDamage)]
    public class OnDamageHandler : IPacketHandler
    {
        public static event Action<Net_OnDamage> OnDamage;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Debug.Log("OnDamageHandler triggered!");
            Net_OnDamage request = (Net_OnDamage)iNetPacket;
            OnDamage?.Invoke(request);
        }
    }
}
