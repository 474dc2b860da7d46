/*
 * Logs a failed-experience packet, casts it to Net_OnExperienceFail and raises the static
 * OnExperienceFail event, which is separate from the OnExperience event raised for regular
 * experience packets.
 */
using System;
using LiteNetLib.Utils;
using NetworkShared;
using NetworkShared.Attributes;
using Networkshared.Packets.ServerClient;
using Networkshared.Extensions;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Renredor.Client.PacketHandlers
{
    [HandlerRegister(PacketType.OnExperienceFail)]
    public class OnExperienceFailHandler : IPacketHandler
    {
        public static event Action<Net_OnExperienceFail> OnExperienceFail;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Debug.Log("OnExperienceFailHandler triggered!");
            Net_OnExperienceFail response = (Net_OnExperienceFail)iNetPacket;
            OnExperienceFail?.Invoke(response);
        }
    }
}
