// The game server stand-in's settings, read from servidor.json (the real server can't be had here).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Renredor.Servidor
{
    public sealed partial class Settings
    {
        public int Port { get; set; } = 9050;
        public string Key { get; set; } = "Renredor";
        public List<AccountSettings> Accounts { get; set; } = new List<AccountSettings>();

        public static Settings Load(string path) =>
            JsonSerializer.Deserialize<Settings>(File.ReadAllText(path), new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
    }

    public sealed class AccountSettings
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string Id { get; set; }
        /// <summary>The characters the account has when the server starts.</summary>
        public List<CharacterSettings> Characters { get; set; } = new List<CharacterSettings>();
    }

    public sealed class CharacterSettings
    {
        public string Name { get; set; }
        public string Gender { get; set; }
    }
}
