/*
 * Forwards server-status packets through the static OnServerStatus event, but only while the main
 * scene is active.
 */
using LiteNetLib.Utils;
using NetworkShared;
using NetworkShared.Attributes;
using NetworkShared.Packets.ServerClient;
using Networkshared.Extensions;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Renredor.Client.PacketHandlers
{
    [HandlerRegister(PacketType.OnServerStatus)]
    public class OnServerStatusRequestHandler : IPacketHandler
    {
        public static event Action<Net_OnServerStatus> OnServerStatus;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            // Outside 01_Main the packet is dropped before the cast, so status updates that arrive
            // during login or character selection are lost rather than queued.
            if (SceneManager.GetActiveScene().name != "01_Main")
            {
                return;
            }

            Net_OnServerStatus response = (Net_OnServerStatus)iNetPacket;
            OnServerStatus?.Invoke(response);
        }
    }
}
