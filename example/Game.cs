// The project as the Unity editor would hold it, for the stand-in host (Unity can't be had here):
// its settings (tags, layers, version, resources) and its scenes, each registered by name with the
// code that builds it.
using System;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Renredor.Example
{
    public sealed class ClientSettings
    {
        public string ServerAddress { get; set; } = "localhost";
        public int ServerPort { get; set; } = 9050;
        public string ConnectionKey { get; set; } = "Renredor";
        public string Version { get; set; } = "0.0.0";

        public static ClientSettings Load(string path) => JsonSerializer.Deserialize<ClientSettings>(File.ReadAllText(path));
    }

    public static class Game
    {
        public static ClientSettings Settings { get; private set; }

        public static void Setup(ClientSettings settings)
        {
            Settings = settings;
            Application.version = settings.Version;
            Resources.Folder = Path.Combine(AppContext.BaseDirectory, "Resources");
            Host.Tags.Add("Character");
            Host.Tags.Add("Creature");
            Host.Layers[8] = "Character";
            Host.Layers[9] = "Creature";
            foreach (Type shown in new[] { typeof(PlayerId), typeof(NpcId), typeof(ItemId), typeof(CreatureId) })
                if (!HostConsole.Positioned.Contains(shown)) HostConsole.Positioned.Add(shown);
            // The island's chunks, which MundoDelServidor builds under itself.
            if (HostConsole.Described.Count == 0) HostConsole.Described.Add(Chunk);
            Host.RegisterScene("00_Login", LoginScene.Build);
            Host.RegisterScene("01_Characters", CharactersScene.Build);
            Host.RegisterScene("01_CreateCharacter", CreateCharacterScene.Build);
            Host.RegisterScene("01_Main", MainScene.Build);
        }

        private static string Chunk(GameObject go) =>
            go.transform.parent != null && go.transform.parent.GetComponent<MundoDelServidor>() != null && go.name.StartsWith("Trozo ")
                ? "chunk, " + go.GetComponentsInChildren<Collider>().Length + " colliders" : null;
    }
}
