// Part of the game server's stand-in: the NPCs from its settings, listed on request, sent to the
// players when their delay runs out, and walked between their points.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using NetworkShared;
using NetworkShared.Attributes;
using NetworkShared.Packets.ServerClient;
using Networkshared.Packets.ServerClient;
using Renredor.Client.Data;

namespace Renredor.Servidor.Handlers
{
    [HandlerRegister(PacketType.SceneNpcStatusRequest)]
    public sealed class NpcStatusHandler : IPacketHandler
    {
        /// <summary>Seconds between two positions sent while an NPC walks.</summary>
        public const float SendEvery = 0.2f;

        private sealed class SceneNpc
        {
            public NpcSettings S;
            public bool Present, Walking;
            public Vector3[] Route;
            public Vector3 At;
            public float Yaw, Wait, SinceSent;
            public int Next = 1;
        }

        private readonly GameServer _server;
        private readonly List<SceneNpc> _npcs;
        private float _clock;

        public NpcStatusHandler(GameServer server)
        {
            _server = server;
            _npcs = server.Settings.Npcs.Select(s => new SceneNpc { S = s }).ToList();
            server.Ticked += Tick;
        }

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            _server.Send(connectionId, new Net_OnSceneNpcStatus { SceneNpcList = _npcs.Where(n => n.Present).Select(Dto).ToArray() });
        }

        private void Tick(float dt)
        {
            _clock += dt;
            foreach (SceneNpc npc in _npcs)
            {
                if (npc.Present) Walk(npc, dt);
                else if (_clock >= npc.S.Delay) Appear(npc);
            }
        }

        private void Appear(SceneNpc npc)
        {
            NpcSettings s = npc.S;
            npc.Route = new[] { Point(s.X, s.Y, s.Z) }.Concat(s.Walk.Select(p => Point(p.X, p.Y, p.Z))).ToArray();
            npc.At = npc.Route[0];
            npc.Wait = s.Pause;
            npc.Present = true;
            Console.WriteLine($"[server] NPC {s.Name} ({s.Id}) appears at ({npc.At.X}, {npc.At.Y}, {npc.At.Z})");
            _server.SendToPlayers(new Net_OnCreateSceneNpc { SceneNpc = Dto(npc) });
        }

        private Vector3 Point(float x, float? y, float z) => new Vector3(x, y ?? Ground(x, z) ?? 0f, z);

        private float? Ground(float x, float z) => _server.Part<MapHandler>()?.GroundTop((int)MathF.Floor(x), (int)MathF.Floor(z));

        /// <summary>Stands Pause seconds at each point, turns to the next one and walks there at Speed.</summary>
        private void Walk(SceneNpc npc, float dt)
        {
            if (npc.Route.Length < 2 || (npc.Wait -= dt) > 0) return;
            Vector3 target = npc.Route[npc.Next];
            if (!npc.Walking)
            {
                npc.Walking = true;
                Face(npc, target);
                Animate(npc, AnimationType.Walking);
            }
            Vector2 way = new Vector2(target.X - npc.At.X, target.Z - npc.At.Z);
            float step = npc.S.Speed * dt;
            if (way.Length() <= step)
            {
                npc.At = target;
                npc.Next = (npc.Next + 1) % npc.Route.Length;
                Move(npc);
                if (npc.S.Pause > 0)
                {
                    npc.Walking = false;
                    npc.Wait = npc.S.Pause;
                    Animate(npc, AnimationType.Idle);
                }
                else Face(npc, npc.Route[npc.Next]);
                return;
            }
            way = Vector2.Normalize(way) * step;
            npc.At = new Vector3(npc.At.X + way.X, 0f, npc.At.Z + way.Y);
            npc.At.Y = Ground(npc.At.X, npc.At.Z) ?? target.Y;
            if ((npc.SinceSent += dt) >= SendEvery) Move(npc);
        }

        private void Face(SceneNpc npc, Vector3 target)
        {
            npc.Yaw = MathF.Atan2(target.X - npc.At.X, target.Z - npc.At.Z) * 180f / MathF.PI;
            _server.SendToPlayers(new Net_OnRotation { PlayerId = npc.S.Id, EntityType = EntityType.Npc, Rotation = new Rotation { Y = npc.Yaw } });
        }

        private void Move(SceneNpc npc)
        {
            npc.SinceSent = 0f;
            _server.SendToPlayers(new Net_OnMovement { PlayerId = npc.S.Id, EntityType = EntityType.Npc, Position = new Position(npc.At.X, npc.At.Y, npc.At.Z) });
        }

        private void Animate(SceneNpc npc, AnimationType animation) =>
            _server.SendToPlayers(new Net_OnAnimation { Id = npc.S.Id, EntityType = EntityType.Npc, AnimationType = animation.ToString() });

        private static SceneNpcNetDto Dto(SceneNpc npc) => new SceneNpcNetDto
        {
            Id = npc.S.Id,
            NpcId = npc.S.Id,
            Position = new Position(npc.At.X, npc.At.Y, npc.At.Z),
            Rotation = new Rotation { Y = npc.Yaw },
            AnimationType = npc.Walking ? AnimationType.Walking : AnimationType.Idle,
            Npc = new Npc(npc.S.Id, npc.S.Name, "", new Health(npc.S.Health, npc.S.MaxHealth > 0 ? npc.S.MaxHealth : npc.S.Health)) { Gender = npc.S.Gender },
        };
    }
}
