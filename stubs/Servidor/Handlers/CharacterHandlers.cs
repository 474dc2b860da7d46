// Part of the game server's stand-in: each account's characters, listed, created and chosen.
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkShared;
using NetworkShared.Attributes;
using Networkshared.Packets.ClientServer;
using Networkshared.Packets.ServerClient;

namespace Renredor.Servidor.Handlers
{
    [HandlerRegister(PacketType.CharacterListRequest)]
    public sealed class CharacterListHandler : IPacketHandler
    {
        private readonly GameServer _server;
        public CharacterListHandler(GameServer server) { _server = server; }

        /// <summary>The characters of the account the session logged in with, whatever id the request names.</summary>
        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            string account = _server.Sessions[connectionId].AccountId;
            CharacterNetDto[] list = _server.Characters.Where(c => account != null && c.AccountId == account)
                .Select(c => new CharacterNetDto { Id = c.Id, Name = c.Name, Gender = c.Gender, IsOnline = false }).ToArray();
            _server.Send(connectionId, new Net_OnCharacterList { CharacterList = list });
        }
    }

    [HandlerRegister(PacketType.CreateCharacterRequest)]
    public sealed class CreateCharacterHandler : IPacketHandler
    {
        public const int MaxCharacters = 5;
        private readonly GameServer _server;
        public CreateCharacterHandler(GameServer server) { _server = server; }

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            var request = (Net_CreateCharacterRequest)iNetPacket;
            string account = _server.Sessions[connectionId].AccountId;
            string name = request.Username?.Trim() ?? "";
            string refusal = account == null ? "Log in before creating a character."
                : name.Length == 0 ? "The name can't be empty."
                : _server.Characters.Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)) ? $"The name {name} is already taken."
                : _server.Characters.Count(c => c.AccountId == account) >= MaxCharacters ? $"An account can have at most {MaxCharacters} characters."
                : null;
            if (refusal != null)
            {
                _server.Send(connectionId, new Net_OnCreateCharacter { PlayerId = "", Success = false, Message = refusal });
                return;
            }
            var character = new CharacterRecord
            {
                Id = "C" + (_server.Characters.Count + 1), AccountId = account, Name = name, Gender = request.Gender,
                SkinColor = request.SkinColor, HairColor = request.HairColor, HairColor2 = request.HairColor2, EyeColor = request.EyeColor,
            };
            _server.Characters.Add(character);
            Console.WriteLine($"[server] account {account} created {name} ({character.Id}, {character.Gender})");
            _server.Send(connectionId, new Net_OnCreateCharacter { PlayerId = character.Id, Success = true, Message = $"{name} has been created." });
        }
    }

    [HandlerRegister(PacketType.CharacterSelectionRequest)]
    public sealed class CharacterSelectionHandler : IPacketHandler
    {
        private readonly GameServer _server;
        public CharacterSelectionHandler(GameServer server) { _server = server; }

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            var request = (Net_CharacterSelectionRequest)iNetPacket;
            Session session = _server.Sessions[connectionId];
            CharacterRecord character = _server.Characters.FirstOrDefault(c => c.Id == request.CharacterId && c.AccountId == session.AccountId);
            bool taken = character != null && _server.Sessions.Values.Any(s => s != session && s.Character == character);
            if (character == null || taken)
            {
                _server.Send(connectionId, new Net_OnCharacterSelection
                {
                    CharacterId = request.CharacterId ?? "", Success = false,
                    Message = taken ? "That character is already in the world." : "That character is not on this account.",
                });
                return;
            }
            session.Character = character;
            _server.Send(connectionId, new Net_OnCharacterSelection { CharacterId = character.Id, Success = true, Message = "" });
        }
    }
}
