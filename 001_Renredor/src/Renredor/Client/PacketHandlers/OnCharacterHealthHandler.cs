/*
 * Logs a health packet, casts it to Net_OnCharacterHealth and forwards it to subscribers of the
 * static OnHealth event; the event name differs from the class name, so subscribers attach to
 * OnHealth.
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
    [HandlerRegister(PacketType.OnHealth)]
    public class OnCharacterHealthHandler : IPacketHandler
    {
        public static event Action<Net_OnCharacterHealth> OnHealth;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Debug.Log("OnCharacterHealthHandler triggered!");
            Net_OnCharacterHealth request = (Net_OnCharacterHealth)iNetPacket;
            OnHealth?.Invoke(request);
        }
    }
}
