/*
 * Casts item-status packets to Net_OnItemStatus and raises the static OnItemStatus event.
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
    [HandlerRegister(PacketType.OnItemStatus)]
    public class OnItemStatusHandler : IPacketHandler
    {
        public static event Action<Net_OnItemStatus> OnItemStatus;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            // The log text reads OnItemStatusRequestHandler, not this class name, so search for
            // that text when tracing these logs.
            Debug.Log("OnItemStatusRequestHandler triggered!");
            Net_OnItemStatus request = (Net_OnItemStatus)iNetPacket;
            OnItemStatus?.Invoke(request);
        }
    }
}
