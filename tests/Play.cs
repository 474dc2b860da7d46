using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LiteNetLib;
using LiteNetLib.Utils;
using NetworkShared;
using NetworkShared.Packets.ServerClient;
using Networkshared.Packets.ClientServer;
using Networkshared.Packets.ServerClient;
using Renredor.Example;
using Renredor.Servidor;
using UnityEngine;
using Xunit;

/// <summary>
/// The game as a player meets it, in this process: the example's client on the Unity stand-in's
/// host, driven through its console commands, and the server stand-in on a loopback port of its own.
/// </summary>
public sealed class Play : IDisposable
{
    /// <summary>
    /// Null when the constructor gets withServer false, so anything that reads Server.Settings,
    /// such as RawPlayer.Enter, needs a Play built with a server.
    /// </summary>
    public readonly GameServer Server;

    public Play(bool withServer = true, Action<Settings> adjust = null)
    {
        // Clears whatever the previous test left on the one shared host before anything else is
        // set up.
        Host.Reset();
        Host.EchoLog = false;
        var settings = Settings.Load(Path.Combine(AppContext.BaseDirectory, "servidor.json"));
        settings.Port = FreePort();
        // Runs after the port is chosen, so a test may change any setting, the port included.
        adjust?.Invoke(settings);
        if (withServer)
        {
            Server = new GameServer(settings);
            Server.StartInBackground();
        }
        ClientSettings client = ClientSettings.Load(Path.Combine(AppContext.BaseDirectory, "cliente.json"));
        // Copied after adjust has run, so client and server agree on the port even if adjust
        // changed it.
        client.ServerPort = settings.Port;
        Game.Setup(client);
        Host.Start("00_Login");
        // One frame lets the login scene load before the first console command arrives.
        Host.Frame();
    }

    private static int FreePort()
    {
        // Binding to port 0 makes the OS pick a free UDP port; the probe is disposed on return,
        // which releases the port for the server to bind.
        using var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
    }

    public string Do(string command) => HostConsole.Execute(command);
    public string Show() => Do("show");
    /// <summary>Runs frames until the screen shows the text; false after the time runs out.</summary>
    public bool Shows(string text, float seconds = 10f) => Host.WaitUntil(() => Show().Contains(text), seconds);
    /// <summary>
    /// Returns false when the seconds run out before the condition holds.
    /// </summary>
    public bool Until(Func<bool> condition, float seconds = 10f) => Host.WaitUntil(condition, seconds);
    /// <summary>
    /// Searches a copy of the log as it stands at the moment of the call.
    /// </summary>
    public bool Logged(string text) => Host.Log.ToList().Any(l => l.Contains(text));
    public string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

    /// <summary>
    /// Only types into the fields and clicks; it does not wait for the server's answer.
    /// </summary>
    public void Login(string email = "ana@renredor.test", string password = "ana-12345")
    {
        Do("type Username " + email);
        Do("type Password " + password);
        Do("click Login - Button");
    }

    /// <summary>Logs in and picks the character (its card is clicked in the character tests), then waits for 01_Main.</summary>
    public void EnterWorld(string characterId)
    {
        Login();
        Assert.True(Until(() => Scene == "01_Characters"));
        // Selects the character by sending the request directly instead of clicking its card.
        NetworkClient.Instance.SendServer(new Net_CharacterSelectionRequest { CharacterId = characterId }, DeliveryMethod.ReliableOrdered);
        Assert.True(Until(() => Scene == "01_Main"));
    }

    /// <summary>Enters and waits for the player standing on the built island.</summary>
    public Character Stand(string characterId)
    {
        EnterWorld(characterId);
        // Waits for both the spawned local player and the finished world build, with up to 60 s
        // allowed for the build.
        Assert.True(Until(() => PlayersManager.Instance?.LocalPlayer != null && MundoDelServidor.Listo, 60f));
        // Half a second of extra frames before the character is returned.
        Do("wait 0.5");
        return PlayersManager.Instance.LocalPlayer;
    }

    public void Dispose()
    {
        // Resetting the host first tears down the client, then the server is stopped if one was
        // started.
        Host.Reset();
        Server?.Stop();
    }
}

/// <summary>Another player's client, plain: a LiteNetLib peer that logs in, enters and sends what it is given.</summary>
internal sealed class RawPlayer : IDisposable
{
    private readonly NetManager _net;
    private readonly NetPeer _peer;
    /// <summary>
    /// Filled on the poll thread and read on the test thread, so every access takes a lock on the
    /// list.
    /// </summary>
    private readonly List<INetPacket> _got = new List<INetPacket>();
    private readonly Thread _poll;
    private readonly string _id;
    /// <summary>
    /// Volatile so that the poll loop sees the flag set by Dispose on another thread.
    /// </summary>
    private volatile bool _stop;

    private RawPlayer(int port, string key, string characterId)
    {
        _id = characterId;
        var packets = new Dictionary<PacketType, Type>();
        // Maps each packet type byte to its class for every INetPacket in the shared assembly
        // whose name starts with Net_On, reading the byte from a throwaway instance; this needs
        // parameterless constructors, and any other packet is ignored.
        foreach (Type t in typeof(INetPacket).Assembly.GetTypes().Where(t => typeof(INetPacket).IsAssignableFrom(t) && t.Name.StartsWith("Net_On")))
            packets[((INetPacket)Activator.CreateInstance(t)).Type] = t;
        var listener = new EventBasedNetListener();
        listener.NetworkReceiveEvent += (peer, reader, channel, method) =>
        {
            // The first byte names the packet; unknown types are dropped, but the reader is
            // recycled either way.
            if (packets.TryGetValue((PacketType)reader.GetByte(), out Type type))
            {
                var packet = (INetPacket)Activator.CreateInstance(type);
                packet.Deserialize(reader);
                lock (_got) _got.Add(packet);
            }
            reader.Recycle();
        };
        _net = new NetManager(listener);
        _net.Start();
        // The key must be the server's own key, which Enter passes in from its settings.
        _peer = _net.Connect("localhost", port, key);
        // The receive handler runs on this thread, because it is the one calling PollEvents every
        // 5 ms.
        _poll = new Thread(() => { while (!_stop) { _net.PollEvents(); Thread.Sleep(5); } }) { IsBackground = true };
        _poll.Start();
    }

    public static RawPlayer Enter(Play play, string email, string password, string characterId)
    {
        // Each step below waits up to 15 s. Any auth reply counts, but selection must report
        // success. Finally the player's own Net_OnMovement is taken as proof that it is in the
        // world.
        var raw = new RawPlayer(play.Server.Settings.Port, play.Server.Settings.Key, characterId);
        Assert.True(play.Until(() => raw._peer.ConnectionState == ConnectionState.Connected, 15f));
        raw.Send(new Net_AuthRequest { Username = email, Password = password });
        Assert.True(play.Until(() => raw.Got<Net_OnAuth>(_ => true), 15f));
        raw.Send(new Net_CharacterSelectionRequest { CharacterId = characterId });
        Assert.True(play.Until(() => raw.Got<Net_OnCharacterSelection>(s => s.Success), 15f));
        raw.Send(new Net_MapRequest());
        Assert.True(play.Until(() => raw.Got<Net_OnMovement>(m => m.PlayerId == characterId), 15f));
        return raw;
    }

    public bool Got<T>(Func<T, bool> match) where T : INetPacket
    {
        lock (_got) return _got.OfType<T>().Any(match);
    }

    /// <summary>
    /// Sent Sequenced, so only the newest movement counts and older ones may be dropped.
    /// </summary>
    public void Move(Vector3 to) =>
        Send(new Net_MovementRequest { Id = _id, EntityType = EntityType.Character, Position = new Position(to.x, to.y, to.z) }, DeliveryMethod.Sequenced);

    public void Send(INetPacket packet, DeliveryMethod method = DeliveryMethod.ReliableOrdered)
    {
        var writer = new NetDataWriter();
        packet.Serialize(writer);
        _peer.Send(writer, method);
    }

    public void Dispose()
    {
        // Dispose can be called twice: a test may call it explicitly and then again through its
        // using.
        if (_stop) return;
        _stop = true;
        // Joins the poll thread before stopping the manager, so that PollEvents is no longer
        // running when it stops.
        _poll.Join();
        _net.Stop();
    }
}
