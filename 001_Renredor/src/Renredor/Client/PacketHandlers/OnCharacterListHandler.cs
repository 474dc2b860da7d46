using System;
using NetworkShared;
using NetworkShared.Attributes;
using Networkshared.Packets.ServerClient;
using UnityEngine;

namespace Renredor.Client.PacketHandlers
{
    /// <summary>
    /// Gestiona recibir la lista de personajes que le ha respondido el servidor
    /// </summary>
    [HandlerRegister(PacketType.CharacterListResponse)]
    public class OnCharacterListHandler : IPacketHandler
    {
        public static event Action<Net_OnCharacterList> OnCharacterList;

        /// <summary>
        /// A list that arrives while nobody is subscribed is logged and lost. It is not stored for
        /// later.
        /// </summary>
        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Debug.Log("OnCharacterList triggered!");
            Net_OnCharacterList response = (Net_OnCharacterList)iNetPacket;
            OnCharacterList?.Invoke(response);
        }
    }
}
