/*
 * Prints each server message to the Unity console with a [Servidor] prefix, then passes the
 * Net_OnServerMessage packet to subscribers of the static OnServerMessage event.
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
    [HandlerRegister(PacketType.OnServerMessage)]
    public class OnServerMessageHandler : IPacketHandler
    {
        public static event Action<Net_OnServerMessage> OnServerMessage;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Net_OnServerMessage response = (Net_OnServerMessage)iNetPacket;

            // Logged whether or not anyone subscribes, so messages always reach the console.
            Debug.Log("[Servidor] " + response.Message);

            OnServerMessage?.Invoke(response);
        }
    }
}
