// Part of the game server's stand-in: accounts and login.
using System;
using System.Linq;
using NetworkShared;
using NetworkShared.Attributes;
using NetworkShared.Packets.ServerClient;
using Networkshared.Packets.ClientServer;
using Networkshared.Packets.ServerClient;

namespace Renredor.Servidor.Handlers
{
    /// <summary>A known e-mail with its password gets the account's id; anything else is told why not.</summary>
    [HandlerRegister(PacketType.AuthRequest)]
    public sealed class AuthHandler : IPacketHandler
    {
        private readonly GameServer _server;
        public AuthHandler(GameServer server) { _server = server; }

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            var request = (Net_AuthRequest)iNetPacket;
            AccountSettings account = _server.Settings.Accounts.FirstOrDefault(a => string.Equals(a.Email, request.Username?.Trim(), StringComparison.OrdinalIgnoreCase));
            string refusal = account == null ? "No account has that e-mail address."
                : account.Password != request.Password ? "The password is not right for that account." : null;
            if (refusal != null)
            {
                Console.WriteLine($"[server] login refused for {request.Username}: {refusal}");
                _server.Send(connectionId, new Net_OnAuthFail { Success = false, Message = refusal });
                return;
            }
            _server.Sessions[connectionId].AccountId = account.Id;
            Console.WriteLine($"[server] {account.Email} logged in as account {account.Id}");
            _server.Send(connectionId, new Net_OnAuth { PlayerId = account.Id });
        }
    }
}
