// Scene 01_Main as the editor holds it (Unity can't be had here): its camera, canvas, managers and
// containers. Each part of the game adds its own objects in a file of its own (MainScene.*.cs).
// MundoDelServidor is not placed: the project's code adds it when the scene loads.
using UnityEngine;

namespace Renredor.Example
{
    public static partial class MainScene
    {
        /// <summary>The scene's roots, as RaicesDelMapa.NoSonMapa names them, for the parts to fill.</summary>
        public sealed class Roots
        {
            public Camera Camera;
            public Canvas Canvas;
            public Transform Managers;
            public Transform Creatures, SceneCreatureContainer, SceneNpcContainer, SceneItemContainer, PlayesContainer, ItemContainer, ContainerManager, Equipment;
        }

        public static void Build()
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            var r = new Roots { Camera = camera.AddComponent<Camera>() };
            var follow = camera.AddComponent<CameraController>();
            Ui.Set(follow, "offsetPosition", new Vector3(0f, 8f, -7f));
            Ui.Set(follow, "fixedRotation", new Vector3(45f, 0f, 0f));
            r.Canvas = Ui.Canvas();
            r.Managers = new GameObject("Managers").transform;
            Ui.EventSystem();
            r.Creatures = new GameObject("Creatures").transform;
            r.SceneCreatureContainer = new GameObject("SceneCreatureContainer").transform;
            r.SceneNpcContainer = new GameObject("SceneNpcContainer").transform;
            r.SceneItemContainer = new GameObject("SceneItemContainer").transform;
            r.PlayesContainer = new GameObject("PlayesContainer").transform;
            r.ItemContainer = new GameObject("ItemContainer").transform;
            r.ContainerManager = new GameObject("ContainerManager").transform;
            r.Equipment = new GameObject("Equipment").transform;
            BuildWorld(r);
            BuildPlayers(r);
            BuildHealth(r);
            BuildNpcs(r);
            BuildItems(r);
            BuildCombat(r);
        }

        static partial void BuildWorld(Roots r);
        static partial void BuildPlayers(Roots r);
        static partial void BuildHealth(Roots r);
        static partial void BuildNpcs(Roots r);
        static partial void BuildItems(Roots r);
        static partial void BuildCombat(Roots r);
    }
}
