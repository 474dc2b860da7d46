// Part of the game server's stand-in: players in the world. A character entering stands on dry ground
// of the island and is shown to everyone; its moves, turns and animations are passed on to the others,
// a position off the island is corrected, and a player who leaves is taken away from the others.
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkShared;
using NetworkShared.Attributes;
using NetworkShared.Packets.ServerClient;
using Networkshared.Packets.ClientServer;
using Networkshared.Packets.ServerClient;

namespace Renredor.Servidor.Handlers
{
    [HandlerRegister(PacketType.MovementRequest)]
    public sealed class MovementHandler : IPacketHandler
    {
        /// <summary>The player's origin stands this high over its soles (the client's model).</summary>
        public const float OverTheGround = 1f;
        /// <summary>How far around a spawn the ground is level, and how far apart players spawn, in cells.</summary>
        private const int Flat = 3, Apart = 5;
        private readonly GameServer _server;

        public MovementHandler(GameServer server)
        {
            _server = server;
            server.Entered += Greet;
            server.Left += Forget;
        }

        /// <summary>The session's own character, when the request names it and it is in the world.</summary>
        public static CharacterRecord Own(GameServer server, int peerId, string id, EntityType type)
        {
            Session s = server.Sessions.TryGetValue(peerId, out Session found) ? found : null;
            return s != null && s.InWorld && type == EntityType.Character && s.Character?.Id == id ? s.Character : null;
        }

        public static Net_OnMovement Movement(CharacterRecord c) =>
            new Net_OnMovement { PlayerId = c.Id, EntityType = EntityType.Character, Position = new Position(c.X, c.Y, c.Z) };

        private static CharacterNetDto Dto(CharacterRecord c) =>
            new CharacterNetDto { Id = c.Id, Name = c.Name, Gender = c.Gender, IsOnline = true };

        private void Greet(Session session)
        {
            CharacterRecord c = session.Character;
            List<CharacterRecord> others = _server.Sessions.Values.Where(s => s.InWorld && s != session && s.Character != null).Select(s => s.Character).ToList();
            if (!c.Placed) Place(c, others);
            _server.Send(session.PeerId, new Net_OnCharacterList { CharacterList = others.Prepend(c).Select(Dto).ToArray() });
            _server.Send(session.PeerId, Movement(c));
            foreach (CharacterRecord other in others) _server.Send(session.PeerId, Movement(other));
            _server.SendToPlayers(new Net_OnCharacterList { CharacterList = new[] { Dto(c) } }, session.PeerId);
            _server.SendToPlayers(Movement(c), session.PeerId);
        }

        /// <summary>
        /// The column nearest the island's middle in the midst of flat dry ground (any dry one if
        /// none is) that no one in the world stands near.
        /// </summary>
        private void Place(CharacterRecord c, List<CharacterRecord> others)
        {
            MapHandler map = _server.Part<MapHandler>();
            int[] l = map.Limits;
            int cx = (l[0] + l[3]) / 2, cz = (l[2] + l[5]) / 2;
            foreach (int flat in new[] { Flat, 0 })
                for (int r = 0; r <= Math.Max(l[3] - l[0], l[5] - l[2]) / 2; r++)
                    for (int x = cx - r; x <= cx + r; x++)
                        for (int z = cz - r; z <= cz + r; z++)
                        {
                            if (Math.Max(Math.Abs(x - cx), Math.Abs(z - cz)) != r || x - flat < l[0] || x + flat > l[3] || z - flat < l[2] || z + flat > l[5]) continue;
                            if (!(map.GroundTop(x, z) is float top) || others.Any(o => Math.Abs(o.X - x - 0.5f) < Apart && Math.Abs(o.Z - z - 0.5f) < Apart)) continue;
                            if (!Enumerable.Range(-flat, 2 * flat + 1).All(dx => Enumerable.Range(-flat, 2 * flat + 1).All(dz => map.GroundTop(x + dx, z + dz) == top))) continue;
                            (c.X, c.Y, c.Z, c.Placed) = (x + 0.5f, top + OverTheGround, z + 0.5f, true);
                            Console.WriteLine($"[server] {c.Name} ({c.Id}) stands at ({c.X}, {c.Y}, {c.Z})");
                            return;
                        }
            throw new InvalidOperationException("The island has no dry ground to stand on.");
        }

        private void Forget(Session session)
        {
            if (session.InWorld && session.Character != null)
                _server.SendToPlayers(new Net_OnDeleteSceneEntity { EntityId = session.Character.Id, EntityType = EntityType.Character });
        }

        /// <summary>A position within the island's limits is kept and passed on; any other is put back.</summary>
        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            var request = (Net_MovementRequest)iNetPacket;
            CharacterRecord c = Own(_server, connectionId, request.Id, request.EntityType);
            if (c == null) return;
            int[] l = _server.Part<MapHandler>().Limits;
            Position p = request.Position;
            if (p.X < l[0] || p.X > l[3] + 1 || p.Z < l[2] || p.Z > l[5] + 1 || p.Y < l[1] || p.Y > l[4] + 1 + OverTheGround)
            {
                Console.WriteLine($"[server] {c.Name} ({c.Id}) went off the island at ({p.X}, {p.Y}, {p.Z}): back to ({c.X}, {c.Y}, {c.Z})");
                _server.Send(connectionId, new Net_OnPositionCorrection { Position = new Position(c.X, c.Y, c.Z) });
                return;
            }
            (c.X, c.Y, c.Z) = (p.X, p.Y, p.Z);
            _server.SendToPlayers(Movement(c), connectionId);
        }
    }

    [HandlerRegister(PacketType.RotationRequest)]
    public sealed class RotationHandler : IPacketHandler
    {
        private readonly GameServer _server;
        public RotationHandler(GameServer server) { _server = server; }

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            var request = (Net_RotationRequest)iNetPacket;
            if (MovementHandler.Own(_server, connectionId, request.Id, request.EntityType) == null) return;
            _server.SendToPlayers(new Net_OnRotation { PlayerId = request.Id, EntityType = EntityType.Character, Rotation = request.Rotation }, connectionId);
        }
    }

    [HandlerRegister(PacketType.AnimationRequest)]
    public sealed class AnimationHandler : IPacketHandler
    {
        private readonly GameServer _server;
        public AnimationHandler(GameServer server) { _server = server; }

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            var request = (Net_AnimationRequest)iNetPacket;
            // Creatures live in the clients' scenes: what one player says of one is passed on to the others.
            if (request.EntityType == EntityType.Creature && _server.Sessions.TryGetValue(connectionId, out Session s) && s.InWorld)
            {
                Console.WriteLine($"[server] creature {request.Id}: {request.AnimationType} (from {s.Character.Name})");
                _server.SendToPlayers(new Net_OnAnimation { Id = request.Id, EntityType = EntityType.Creature, AnimationType = request.AnimationType }, connectionId);
                return;
            }
            if (MovementHandler.Own(_server, connectionId, request.Id, request.EntityType) == null) return;
            _server.SendToPlayers(new Net_OnAnimation { Id = request.Id, EntityType = EntityType.Character, AnimationType = request.AnimationType }, connectionId);
        }
    }
}
