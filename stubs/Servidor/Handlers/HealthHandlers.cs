// Part of the game server's stand-in: characters' health, mana and experience. A player entering gets
// its own and the others' health and mana and its experience, and the others get its health and mana;
// damage a player asks for on its own character (drowning) lowers its health for everyone to see; its
// experience is told on request.
using System;
using System.Collections.Generic;
using NetworkShared;
using NetworkShared.Attributes;
using Networkshared.Packets.ClientServer;
using Networkshared.Packets.ServerClient;
using Renredor.Client.Data;

namespace Renredor.Servidor.Handlers
{
    [HandlerRegister(PacketType.DamageRequest)]
    public sealed class HealthHandler : IPacketHandler
    {
        private readonly GameServer _server;
        private readonly List<Session> _entered = new List<Session>();

        public HealthHandler(GameServer server)
        {
            _server = server;
            // Greeted on the next tick, once every part has shown the character: its first movement
            // is what makes it on the clients.
            server.Entered += _entered.Add;
            server.Ticked += _ => Greet();
        }

        public static Net_OnCharacterHealth HealthOf(CharacterRecord c) =>
            new Net_OnCharacterHealth { PlayerId = c.Id, Health = new Health(c.Health, c.MaxHealth) };

        public static Net_OnCharacterMana ManaOf(CharacterRecord c) =>
            new Net_OnCharacterMana { CharacterId = c.Id, Mana = new Mana(c.Mana, c.MaxMana) };

        public static Experience ExperienceOf(CharacterRecord c) => new Experience(c.Experience, c.TotalExperience, c.Level, c.NextLevel);

        private void Greet()
        {
            foreach (Session s in _entered)
            {
                CharacterRecord c = s.Character;
                if (!s.InWorld || !_server.Sessions.ContainsKey(s.PeerId)) continue;
                if (!c.StatsSet)
                {
                    HealthSettings h = _server.Settings.Health;
                    (c.Health, c.MaxHealth, c.Mana, c.MaxMana) = (h.Health, h.MaxHealth, h.Mana, h.MaxMana);
                    (c.Experience, c.TotalExperience, c.Level, c.NextLevel, c.StatsSet) = (h.Experience, h.TotalExperience, h.Level, h.NextLevel, true);
                }
                _server.Send(s.PeerId, HealthOf(c));
                _server.Send(s.PeerId, ManaOf(c));
                _server.Send(s.PeerId, new Net_OnCharacterAttribute { CharacterId = c.Id, Attribute = "Experience", Experience = ExperienceOf(c) });
                foreach (Session o in _server.Sessions.Values)
                    if (o != s && o.InWorld && o.Character != null && o.Character.StatsSet)
                    {
                        _server.Send(s.PeerId, HealthOf(o.Character));
                        _server.Send(s.PeerId, ManaOf(o.Character));
                    }
                _server.SendToPlayers(HealthOf(c), s.PeerId);
                _server.SendToPlayers(ManaOf(c), s.PeerId);
            }
            _entered.Clear();
        }

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            var request = (Net_DamageRequest)iNetPacket;
            CharacterRecord c = MovementHandler.Own(_server, connectionId, request.CharacterId, request.EntityType);
            if (c == null || request.DamageAmount <= 0 || c.Health <= 0) return;
            c.Health = Math.Max(0, c.Health - request.DamageAmount);
            Console.WriteLine($"[server] {c.Name} ({c.Id}) takes {request.DamageAmount} damage ({request.Id}): {c.Health}/{c.MaxHealth}");
            _server.Send(connectionId, new Net_OnDamage { PlayerId = c.Id, DamageAmount = request.DamageAmount, EntityType = EntityType.Character, Health = new Health(c.Health, c.MaxHealth) });
            _server.SendToPlayers(HealthOf(c));
        }
    }

    [HandlerRegister(PacketType.ExperienceRequest)]
    public sealed class ExperienceHandler : IPacketHandler
    {
        private readonly GameServer _server;
        public ExperienceHandler(GameServer server) { _server = server; }

        /// <summary>The request's own figures (all zero from MainUI) are not read: it only asks.</summary>
        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            if (!_server.Sessions.TryGetValue(connectionId, out Session s) || !s.InWorld) return;
            _server.Send(connectionId, new Net_OnExperience { PlayerId = s.Character.Id, Experience = HealthHandler.ExperienceOf(s.Character) });
        }
    }
}
