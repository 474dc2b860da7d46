/*
 * Casts the server's character-creation response to Net_OnCreateCharacter and raises the static
 * OnCreateCharacter event, doing nothing else; without subscribers the response is discarded.
 */
using System;
using NetworkShared;
using Networkshared.Packets.ServerClient;
using NetworkShared.Attributes;

namespace Renredor.Client.PacketHandlers
{
    /// <summary>
    /// Gestiona la creacion de un nuevo persona
    /// </summary>
    [HandlerRegister(PacketType.OnCreateCharacter)]
    public class OnCreateCharacterHandler : IPacketHandler
    {
        public static event Action<Net_OnCreateCharacter> OnCreateCharacter;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Net_OnCreateCharacter response = (Net_OnCreateCharacter)iNetPacket;
            OnCreateCharacter?.Invoke(response);
        }
    }
}
