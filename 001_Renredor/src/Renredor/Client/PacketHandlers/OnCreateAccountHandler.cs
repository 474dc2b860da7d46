/*
 * Logs that an account was created and passes the Net_OnCreateAccount response to OnCreateAccount
 * subscribers.
 */
using System;
using NetworkShared;
using Networkshared.Packets.ServerClient;
using NetworkShared.Attributes;
using UnityEngine;

namespace Renredor.Client.PacketHandlers
{
    /// <summary>
    /// Gestiona crear una nueva cuenta
    /// </summary>
    [HandlerRegister(PacketType.OnCreateAccount)]
    public class OnCreateAccountHandler : IPacketHandler
    {
        public static event Action<Net_OnCreateAccount> OnCreateAccount;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            // The message is logged before the cast, so it still appears if a wrong packet type
            // then throws.
            Debug.Log("Account has been created");
            Net_OnCreateAccount response = (Net_OnCreateAccount)iNetPacket;
            OnCreateAccount?.Invoke(response);
        }
    }
}
