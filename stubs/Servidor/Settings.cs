// The game server stand-in's settings, read from servidor.json (the real server can't be had here).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Renredor.Servidor
{
    public sealed class Settings
    {
        public int Port { get; set; } = 9050;
        public string Key { get; set; } = "Renredor";
        public List<Account> Accounts { get; set; } = new List<Account>();

        public static Settings Load(string path) =>
            JsonSerializer.Deserialize<Settings>(File.ReadAllText(path), new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip });
    }

    public sealed class Account
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string Id { get; set; }
    }
}
