/*
 * Logs each experience packet, casts it to Net_OnExperience and raises the static OnExperience
 * event; subscribers share one event across all instances, and a packet of any other type makes
 * the cast throw.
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
    [HandlerRegister(PacketType.OnExperience)]
    public class OnExperienceHandler : IPacketHandler
    {
        public static event Action<Net_OnExperience> OnExperience;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Debug.Log("OnExperienceHandler triggered!");
            Net_OnExperience request = (Net_OnExperience)iNetPacket;
            OnExperience?.Invoke(request);
        }
    }
}
