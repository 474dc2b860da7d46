/*
 * Logs a scene-change packet, casts it to Net_OnSceneChange and raises the static OnSceneChange
 * event; unlike the auth and selection handlers, it loads no scene itself and leaves that to
 * subscribers.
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
    [HandlerRegister(PacketType.OnSceneChange)]
    public class OnSceneChangeHandler : IPacketHandler
    {
        public static event Action<Net_OnSceneChange> OnSceneChange;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Debug.Log("OnSceneChangeHandler triggered!");
            Net_OnSceneChange request = (Net_OnSceneChange)iNetPacket;
            OnSceneChange?.Invoke(request);
        }
    }
}
