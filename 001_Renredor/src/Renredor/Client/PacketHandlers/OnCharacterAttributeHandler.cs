/*
 * Logs receipt of a character-attribute packet, casts it to Net_OnCharacterAttribute and raises
 * the static OnCharacterAttribute event. Because the event is static, every subscriber across the
 * client sees each update, and a packet of another type here would throw InvalidCastException.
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
    [HandlerRegister(PacketType.OnCharacterAttribute)]
    public class OnCharacterAttributeHandler : IPacketHandler
    {
        public static event Action<Net_OnCharacterAttribute> OnCharacterAttribute;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Debug.Log("OnCharacterAttributeHandler triggered!");
            Net_OnCharacterAttribute request = (Net_OnCharacterAttribute)iNetPacket;
            OnCharacterAttribute?.Invoke(request);
        }
    }
}
