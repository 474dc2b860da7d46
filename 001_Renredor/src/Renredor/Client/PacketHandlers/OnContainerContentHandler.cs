/*
 * Forwards container-content packets to subscribers of the static OnContainerContent event after
 * logging the container ID.
 */
using NetworkShared;
using NetworkShared.Attributes;
using Networkshared.Packets.ServerClient;
using System;
using UnityEngine;

namespace Renredor.Client.PacketHandlers
{
    [HandlerRegister(PacketType.OnContainerContent)]
    public class OnContainerContentHandler : IPacketHandler
    {
        public static event Action<Net_OnContainerContent> OnContainerContent;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Net_OnContainerContent response = (Net_OnContainerContent)iNetPacket;
            // The null-conditional keeps this log line from throwing when the packet carries no
            // container; the ID then prints as empty.
            Debug.Log("OnContainerContentHandler: mochila " + response.Container?.ID + ".");
            OnContainerContent?.Invoke(response);
        }
    }
}
