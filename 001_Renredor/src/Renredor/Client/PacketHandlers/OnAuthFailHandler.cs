/*
 * Handles a failed-authentication packet: it logs to the Unity console, casts the packet to
 * Net_OnAuthFail and forwards it to subscribers of the static OnAuthFail event.
 */
using System;
using LiteNetLib.Utils;
using NetworkShared;
using NetworkShared.Attributes;
using NetworkShared.Packets.ServerClient;
using Networkshared.Extensions;
using UnityEngine;

namespace Renredor.Client.PacketHandlers
{
    [HandlerRegister(PacketType.OnAuthFail)]
    public class OnAuthFailHandler : IPacketHandler
    {
        public static event Action<Net_OnAuthFail> OnAuthFail;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Debug.Log("FAIL!");
            Net_OnAuthFail request = (Net_OnAuthFail)iNetPacket;
            OnAuthFail?.Invoke(request);
        }
    }
}
