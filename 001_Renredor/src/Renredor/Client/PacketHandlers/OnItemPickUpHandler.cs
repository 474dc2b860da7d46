/*
 * Logs each item pick-up packet, casts it to Net_OnItemPickUp and raises the static OnItemPickUp
 * event; the handler keeps no inventory state, so any change to items shown on the client happens
 * in subscribers.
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
    [HandlerRegister(PacketType.OnItemPickUp)]
    public class OnItemPickUpHandler : IPacketHandler
    {
        public static event Action<Net_OnItemPickUp> OnItemPickUp;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Debug.Log("OnItemPickUpHandler triggered!");
            Net_OnItemPickUp request = (Net_OnItemPickUp)iNetPacket;
            OnItemPickUp?.Invoke(request);
        }
    }
}
