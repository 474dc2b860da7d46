/*
 * Loads the character scene on a successful-authentication packet, then forwards the packet
 * through the static OnAuth event.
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
    [HandlerRegister(PacketType.OnAuth)]
    public class OnAuthHandler : IPacketHandler
    {
        public static event Action<Net_OnAuth> OnAuth;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            // Unity applies LoadScene on the next frame, so OnAuth subscribers still run in the
            // current scene.
            SceneManager.LoadScene("01_Characters"); 
            Net_OnAuth response = (Net_OnAuth)iNetPacket;
            OnAuth?.Invoke(response);
        }
    }
}
