// The game server's stand-in (the real server can't be had here): LiteNetLib on loopback. It reads
// each request with the project's own packet classes and hands it to the handler of this assembly
// whose [HandlerRegister] names its type; handlers answer with the packets the client expects.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading;
using LiteNetLib;
using LiteNetLib.Utils;
using NetworkShared;
using NetworkShared.Attributes;

namespace Renredor.Servidor
{
    public sealed class GameServer
    {
        public readonly Settings Settings;
        /// <summary>What each connected peer has told the server, by peer id.</summary>
        public readonly Dictionary<int, Session> Sessions = new Dictionary<int, Session>();
        /// <summary>Every character of every account, in memory.</summary>
        public readonly List<CharacterRecord> Characters = new List<CharacterRecord>();
        /// <summary>Raised on the server's thread each poll with the seconds since the last one.</summary>
        public event Action<float> Ticked;
        /// <summary>A session's chosen character has come into the world (its client is in 01_Main).</summary>
        public event Action<Session> Entered;
        public event Action<Session> Left;

        private readonly Dictionary<PacketType, Type> _packets = new Dictionary<PacketType, Type>();
        private readonly Dictionary<PacketType, IPacketHandler> _handlers = new Dictionary<PacketType, IPacketHandler>();
        private readonly NetDataWriter _writer = new NetDataWriter();
        private readonly NetManager _net;
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private double _lastTick;
        private Thread _thread;
        private volatile bool _stop;

        public GameServer(Settings settings)
        {
            Settings = settings;
            foreach (Type type in typeof(INetPacket).Assembly.GetTypes())
                if (typeof(INetPacket).IsAssignableFrom(type) && !type.IsInterface && !type.IsAbstract)
                    _packets[((INetPacket)Activator.CreateInstance(type)).Type] = type;
            foreach (AccountSettings account in settings.Accounts)
                foreach (CharacterSettings c in account.Characters)
                    Characters.Add(new CharacterRecord { Id = "C" + (Characters.Count + 1), AccountId = account.Id, Name = c.Name, Gender = c.Gender });
            foreach (Type type in typeof(GameServer).Assembly.GetTypes())
                if (type.GetCustomAttribute<HandlerRegisterAttribute>() is { } register)
                    _handlers[register.PacketType] = (IPacketHandler)Activator.CreateInstance(type, this);

            var listener = new EventBasedNetListener();
            listener.ConnectionRequestEvent += request => request.AcceptIfKey(Settings.Key);
            listener.PeerConnectedEvent += peer =>
            {
                Sessions[peer.Id] = new Session { PeerId = peer.Id, Peer = peer };
                Console.WriteLine($"[server] peer {peer.Id} connected");
            };
            listener.PeerDisconnectedEvent += (peer, info) =>
            {
                if (!Sessions.Remove(peer.Id, out Session session)) return;
                Console.WriteLine($"[server] peer {peer.Id} left ({info.Reason})");
                Left?.Invoke(session);
            };
            listener.NetworkReceiveEvent += Receive;
            _net = new NetManager(listener);
        }

        public void Start()
        {
            if (!_net.Start(IPAddress.Loopback, IPAddress.IPv6Loopback, Settings.Port))
                throw new InvalidOperationException("The port " + Settings.Port + " could not be opened.");
            Console.WriteLine($"[server] listening on loopback, port {Settings.Port}");
        }

        /// <summary>Runs the server on a thread of its own until Stop.</summary>
        public void StartInBackground()
        {
            Start();
            _thread = new Thread(() => { while (!_stop) { Poll(); Thread.Sleep(10); } }) { IsBackground = true, Name = "Servidor" };
            _thread.Start();
        }

        public void Stop()
        {
            _stop = true;
            _thread?.Join(1000);
            _net.Stop();
        }

        /// <summary>Once per character and connection: the parts of the world greet it.</summary>
        public void Enter(Session session)
        {
            if (session.InWorld || session.Character == null) return;
            session.InWorld = true;
            Console.WriteLine($"[server] {session.Character.Name} ({session.Character.Id}) entered the world");
            Entered?.Invoke(session);
        }

        public T Part<T>() where T : class, IPacketHandler
        {
            foreach (IPacketHandler handler in _handlers.Values)
                if (handler is T part) return part;
            return null;
        }

        /// <summary>Takes what arrived and lets time-driven parts move.</summary>
        public void Poll()
        {
            _net.PollEvents();
            double now = _clock.Elapsed.TotalSeconds;
            float dt = (float)(now - _lastTick);
            _lastTick = now;
            Ticked?.Invoke(dt);
        }

        public void Send(int peerId, INetPacket packet, DeliveryMethod method = DeliveryMethod.ReliableOrdered)
        {
            if (!Sessions.TryGetValue(peerId, out Session session)) return;
            lock (_writer)
            {
                _writer.Reset();
                packet.Serialize(_writer);
                session.Peer.Send(_writer, method);
            }
        }

        /// <summary>To every peer that plays a character in the world, but one.</summary>
        public void SendToPlayers(INetPacket packet, int exceptPeerId = -1)
        {
            foreach (Session s in new List<Session>(Sessions.Values))
                if (s.PeerId != exceptPeerId && s.InWorld) Send(s.PeerId, packet);
        }

        private void Receive(NetPeer peer, NetPacketReader reader, byte channel, DeliveryMethod method)
        {
            try
            {
                var type = (PacketType)reader.GetByte();
                if (!_packets.TryGetValue(type, out Type packetType) || !_handlers.TryGetValue(type, out IPacketHandler handler))
                {
                    Console.WriteLine($"[server] nothing handles {type}");
                    return;
                }
                var packet = (INetPacket)Activator.CreateInstance(packetType);
                packet.Deserialize(reader);
                handler.Handle(packet, peer.Id);
            }
            catch (Exception e)
            {
                Console.WriteLine("[server] a request could not be handled: " + e);
            }
            finally
            {
                reader.Recycle();
            }
        }
    }

    /// <summary>One connected client: its account and, once chosen, its character in the world.</summary>
    public sealed class Session
    {
        public int PeerId;
        public NetPeer Peer;
        public string AccountId;
        /// <summary>The character chosen to play, once the server has accepted it.</summary>
        public CharacterRecord Character;
        public bool InWorld;
    }
}
