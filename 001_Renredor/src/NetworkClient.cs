using System;
using System.Collections.Generic;
using System.Reflection;
using LiteNetLib;
using LiteNetLib.Utils;
using NetworkShared;
using NetworkShared.Attributes;
using Networkshared.Packets.ServerClient;
using Renredor.Client.PacketHandlers;
using UnityEngine;

/// <summary>
/// The one connection to the game server, kept across scene loads. Packets that arrive are read on
/// the main thread each frame: the first byte names the packet type, that packet is deserialized
/// and handed to the handler whose [HandlerRegister] names the type.
/// </summary>
public class NetworkClient : MonoBehaviour
{
    /// <summary>Null until the login scene's client wakes; it is never created on demand.</summary>
    public static NetworkClient Instance { get; private set; }

    [SerializeField] private string serverAddress = "localhost";
    [SerializeField] private int serverPort = 9050;
    [SerializeField] private string connectionKey = "Renredor";
    /// <summary>Seconds without a packet (pings included) after which the server counts as silent.</summary>
    [SerializeField] private float silentAfterSeconds = 3f;

    private static Dictionary<PacketType, Type> _packets;
    private static Dictionary<PacketType, IPacketHandler> _handlers;

    private readonly NetDataWriter _writer = new NetDataWriter();
    private NetManager _net;
    private NetPeer _server;

    /// <summary>
    /// The account id after login, then the id of the character chosen to play.
    /// </summary>
    public string LocalPlayerId { get; private set; }

    public bool IsConnected => _server != null && _server.ConnectionState == ConnectionState.Connected;

    /// <summary>Connected, yet nothing heard from the server for a while.</summary>
    public bool IsServerSilent => IsConnected && _server.TimeSinceLastPacket > silentAfterSeconds * 1000f;

    private void Awake()
    {
        // 00_Login is loaded again after a logout: the client that came through it stays.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        RegisterPackets();
        OnAuthHandler.OnAuth += KeepAccount;
        OnCharacterSelectionHandler.OnCharacterSelection += KeepCharacter;
    }

    private void OnDestroy()
    {
        if (Instance != this) return;
        OnAuthHandler.OnAuth -= KeepAccount;
        OnCharacterSelectionHandler.OnCharacterSelection -= KeepCharacter;
        Disconnect();
        Instance = null;
    }

    private void KeepAccount(Net_OnAuth auth) => LocalPlayerId = auth.PlayerId;

    private void KeepCharacter(Net_OnCharacterSelection selection) => LocalPlayerId = selection.CharacterId;

    private static void RegisterPackets()
    {
        if (_packets != null) return;
        _packets = new Dictionary<PacketType, Type>();
        _handlers = new Dictionary<PacketType, IPacketHandler>();
        foreach (Type type in typeof(NetworkClient).Assembly.GetTypes())
        {
            if (type.IsAbstract || type.IsInterface) continue;
            if (typeof(INetPacket).IsAssignableFrom(type))
                _packets[((INetPacket)Activator.CreateInstance(type)).Type] = type;
            HandlerRegisterAttribute register = type.GetCustomAttribute<HandlerRegisterAttribute>();
            if (register != null && typeof(IPacketHandler).IsAssignableFrom(type))
                _handlers[register.PacketType] = (IPacketHandler)Activator.CreateInstance(type);
        }
    }

    /// <summary>Starts connecting; harmless while connected or connecting.</summary>
    public void Connect()
    {
        if (_server != null && (_server.ConnectionState & (ConnectionState.Outgoing | ConnectionState.Connected)) != 0)
            return;
        if (_net == null)
        {
            var listener = new EventBasedNetListener();
            listener.NetworkReceiveEvent += Receive;
            listener.PeerDisconnectedEvent += (peer, info) => Debug.LogWarning("Disconnected from the server: " + info.Reason);
            _net = new NetManager(listener);
            _net.Start();
        }
        Debug.Log($"Connecting to {serverAddress}:{serverPort}...");
        _server = _net.Connect(serverAddress, serverPort, connectionKey);
    }

    public void Disconnect()
    {
        _net?.DisconnectAll();
        _net?.Stop();
        _net = null;
        _server = null;
    }

    public void SendServer<T>(T packet, DeliveryMethod deliveryMethod) where T : INetSerializable
    {
        if (!IsConnected)
        {
            Debug.LogWarning("Not connected: " + typeof(T).Name + " was not sent.");
            return;
        }
        _writer.Reset();
        packet.Serialize(_writer);
        _server.Send(_writer, deliveryMethod);
    }

    private void Update()
    {
        _net?.PollEvents();
    }

    private void Receive(NetPeer peer, NetPacketReader reader, byte channel, DeliveryMethod deliveryMethod)
    {
        try
        {
            var type = (PacketType)reader.GetByte();
            if (!_packets.TryGetValue(type, out Type packetType) || !_handlers.TryGetValue(type, out IPacketHandler handler))
            {
                Debug.LogWarning("No handler for the packet " + type + ".");
                return;
            }
            var packet = (INetPacket)Activator.CreateInstance(packetType);
            packet.Deserialize(reader);
            handler.Handle(packet, peer.Id);
        }
        catch (Exception e)
        {
            Debug.LogError("A packet from the server could not be read: " + e);
        }
        finally
        {
            reader.Recycle();
        }
    }
}
