/*
 * Logs a mana packet, casts it to Net_OnCharacterMana and raises the static OnCharacterMana event;
 * if nothing has subscribed yet, the null-conditional invoke drops the update without error.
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
    [HandlerRegister(PacketType.OnMana)]
    public class OnCharacterManaHandler : IPacketHandler
    {
        public static event Action<Net_OnCharacterMana> OnCharacterMana;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Debug.Log("OnCharacterManaHandler triggered!");
            Net_OnCharacterMana request = (Net_OnCharacterMana)iNetPacket;
            OnCharacterMana?.Invoke(request);
        }
    }
}
