using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Renredor.Example;
using Renredor.Servidor;
using UnityEngine;

/// <summary>
/// The game as a player meets it, in this process: the example's client on the Unity stand-in's
/// host, driven through its console commands, and the server stand-in on a loopback port of its own.
/// </summary>
public sealed class Play : IDisposable
{
    public readonly GameServer Server;

    public Play(bool withServer = true, Action<Settings> adjust = null)
    {
        Host.Reset();
        Host.EchoLog = false;
        var settings = Settings.Load(Path.Combine(AppContext.BaseDirectory, "servidor.json"));
        settings.Port = FreePort();
        adjust?.Invoke(settings);
        if (withServer)
        {
            Server = new GameServer(settings);
            Server.StartInBackground();
        }
        ClientSettings client = ClientSettings.Load(Path.Combine(AppContext.BaseDirectory, "cliente.json"));
        client.ServerPort = settings.Port;
        Game.Setup(client);
        Host.Start("00_Login");
        Host.Frame();
    }

    private static int FreePort()
    {
        using var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
    }

    public string Do(string command) => HostConsole.Execute(command);
    public string Show() => Do("show");
    /// <summary>Runs frames until the screen shows the text; false after the time runs out.</summary>
    public bool Shows(string text, float seconds = 10f) => Host.WaitUntil(() => Show().Contains(text), seconds);
    public bool Until(Func<bool> condition, float seconds = 10f) => Host.WaitUntil(condition, seconds);
    public bool Logged(string text) => Host.Log.ToList().Any(l => l.Contains(text));
    public string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

    public void Login(string email = "ana@renredor.test", string password = "ana-12345")
    {
        Do("type Username " + email);
        Do("type Password " + password);
        Do("click Login - Button");
    }

    public void Dispose()
    {
        Host.Reset();
        Server?.Stop();
    }
}
