/*
 * Passes each creature-spawn packet, cast to Net_OnCreateSceneCreature, to subscribers of the
 * static OnCreateSceneCreature event; the handler itself keeps no record of spawned creatures.
 */
using System;
using NetworkShared;
using NetworkShared.Attributes;
using Networkshared.Packets.ServerClient;
using Networkshared.Extensions;

namespace Renredor.Client.PacketHandlers
{
    [HandlerRegister(PacketType.OnCreateSceneCreature)]
    public class OnCreateSceneCreatureHandler : IPacketHandler
    {
        public static event Action<Net_OnCreateSceneCreature> OnCreateSceneCreature;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Net_OnCreateSceneCreature response = (Net_OnCreateSceneCreature)iNetPacket;
            OnCreateSceneCreature?.Invoke(response);
        }
    }
}
