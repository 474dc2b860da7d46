// Scene 01_Main's NPC part as the editor holds it (Unity can't be had here): the SceneNpcManager and
// its NPC prefab (name and health bar over a blank model, which carries the Animator).
using UnityEngine;
using UnityEngine.UI;

namespace Renredor.Example
{
    public static partial class MainScene
    {
        static partial void BuildNpcs(Roots r)
        {
            // The manager is added to the Managers root object itself rather than to a child
            // object of its own, unlike PlayersManager and UIManager.
            var manager = r.Managers.gameObject.AddComponent<SceneNpcManager>();
            Ui.Set(manager, "_sceneNpcsContainer", r.SceneNpcContainer.gameObject);
            Ui.Set(manager, "_sceneNpcPrefab", NpcPrefab());
            // The manager takes index 1 of each array.
            Ui.Set(manager, "maleNpcPrefabs", new[] { NpcModel("Male NPC 0"), NpcModel("Male NPC 1") });
            Ui.Set(manager, "femaleNpcPrefabs", new[] { NpcModel("Female NPC 0"), NpcModel("Female NPC 1") });
        }

        /// <summary>
        /// Each NPC model is an empty prefab that carries only an Animator.
        /// </summary>
        static GameObject NpcModel(string name) => Host.Prefab(name, go => go.AddComponent<Animator>());

        static GameObject NpcPrefab() => Host.Prefab("Npc", go =>
        {
            go.AddComponent<NpcId>();
            new GameObject("ModelContainer").transform.SetParent(go.transform, false);
            // The bars sit 2.2 units above the NPC's origin on a world-space canvas, so they float
            // over it in the scene. LookAtCamera is on the same object.
            GameObject bars = Ui.Object("Canvas", go.transform);
            bars.transform.localPosition = new Vector3(0f, 2.2f, 0f);
            bars.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            bars.AddComponent<LookAtCamera>();
            GameObject nameBar = Ui.Panel(bars.transform, "NameBar");
            // The name text starts empty.
            Ui.Set(go.AddComponent<NpcName>(), "_username", Ui.Text(nameBar.transform, "Name", ""));
            Slider slider = Ui.Slider(bars.transform, "HealthBar", out Image fill);
            var healthBar = slider.gameObject.AddComponent<HealthBar>();
            // This builds the same gradient Fade(Color.red, Color.green) gives: red at 0 and green
            // at 1. Its single alpha key of 1 keeps it opaque across the whole range, as Fade's
            // two alpha keys do.
            var gradient = new Gradient();
            gradient.SetKeys(new[] { new GradientColorKey(Color.red, 0f), new GradientColorKey(Color.green, 1f) }, new[] { new GradientAlphaKey(1f, 0f) });
            Ui.Set(healthBar, "slider", slider);
            Ui.Set(healthBar, "gradient", gradient);
            Ui.Set(healthBar, "fill", fill);
            // NpcHealth takes the bar through a public field, while the bar's own private fields
            // are set by name above.
            go.AddComponent<NpcHealth>().healthBar = healthBar;
            go.AddComponent<NpcAnimator>();
            go.AddComponent<NpcMovement>();
        });
    }
}
