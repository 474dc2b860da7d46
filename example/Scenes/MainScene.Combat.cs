// Scene 01_Main's combat part as the editor holds it (Unity can't be had here): a creature standing
// on the island, the target manager, the arrow the server's bows name, the spell button and the old
// floor generator with its blank tiles.
using UnityEngine;
using UnityEngine.UI;

namespace Renredor.Example
{
    public static partial class MainScene
    {
        private static GameObject _arrow, _spell, _tile1, _tile2;

        static partial void BuildCombat(Roots r)
        {
            Resources.Register("Projectiles/Arrow", _arrow ??= Host.Prefab("Arrow", BuildArrow));
            BuildCreature(r.Creatures);

            var targets = new GameObject("TargetManager").AddComponent<TargetManager>();
            targets.transform.SetParent(r.Managers, false);
            Ui.Set(targets, "mainCamera", r.Camera);
            Ui.Set(targets, "targetLayer", (LayerMask)LayerMask.GetMask("Creature"));

            var spells = new GameObject("SpellManager").AddComponent<SpellManager>();
            spells.transform.SetParent(r.Managers, false);
            spells.prefab = _spell ??= Host.Prefab("Spell", go => Ui.Text(go.transform, "Name - TMP", "Spell"));
            Ui.Button(r.Canvas.transform, "Spell - Button", "Spell", spells, nameof(SpellManager.InstanciarPrefabEnPosicion));

            var floor = new GameObject("Suelo").AddComponent<GeneradorSuelo>();
            floor.prefabSuelo1 = _tile1 ??= Host.Prefab("Suelo 1", _ => { });
            floor.prefabSuelo2 = _tile2 ??= Host.Prefab("Suelo 2", _ => { });
            (floor.ancho, floor.largo) = (3, 2);
        }

        private static void BuildArrow(GameObject go)
        {
            go.AddComponent<Rigidbody>().useGravity = false;
            var box = go.AddComponent<BoxCollider>();
            (box.isTrigger, box.size) = (true, new Vector3(0.1f, 0.1f, 0.5f));
            Ui.Set(go.AddComponent<Projectile>(), "speed", 12f);
        }

        /// <summary>
        /// A wolf on the default island's flat ground (top y 5), 5 units west of where the first player
        /// spawns and 4 from the floor bow.
        /// Its model's capsule (tagged, with the bars and the blank mesh below it) takes clicks; the
        /// box under the model, two levels below the creature, is what arrows aim at and hit.
        /// </summary>
        private static void BuildCreature(Transform creatures)
        {
            int layer = LayerMask.NameToLayer("Creature");
            var go = new GameObject("Wolf") { tag = "Creature", layer = layer };
            go.transform.SetParent(creatures, false);
            go.transform.position = new Vector3(-6.5f, 5f, 2.5f);

            var model = new GameObject("Model") { tag = "Creature", layer = layer };
            model.transform.SetParent(go.transform, false);
            model.AddComponent<Animator>();
            var capsule = model.AddComponent<CapsuleCollider>();
            (capsule.center, capsule.radius, capsule.height) = (new Vector3(0f, 0.8f, 0f), 0.5f, 1.6f);
            var body = new GameObject("Body") { layer = layer };
            body.transform.SetParent(model.transform, false);
            var box = body.AddComponent<BoxCollider>();
            (box.center, box.size) = (new Vector3(0f, 0.8f, 0f), new Vector3(0.8f, 1.4f, 0.8f));
            new GameObject("Mesh").AddComponent<SkinnedMeshRenderer>().transform.SetParent(model.transform, false);

            GameObject ui = Ui.Object("CreatureUI", model.transform);
            ui.transform.localPosition = new Vector3(0f, 2.2f, 0f);
            ui.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            ui.AddComponent<LookAtPlayerCamera>();
            Ui.Set(go.AddComponent<CreatureName>(), "_name", Ui.Text(ui.transform, "Name", "Wolf"));
            Slider slider = Ui.Slider(ui.transform, "HealthBar", out Image fill);
            (slider.maxValue, slider.value) = (30f, 30f);
            var bar = slider.gameObject.AddComponent<HealthBar>();
            Ui.Set(bar, "slider", slider);
            Ui.Set(bar, "gradient", Fade(Color.red, Color.green));
            Ui.Set(bar, "fill", fill);

            Ui.Set(go.AddComponent<CreatureId>(), "creatureId", "Cr1");
            var health = go.AddComponent<CreatureHealth>();
            Ui.Set(health, "maxHealth", 30);
            Ui.Set(health, "currentHealth", 30);
            health.healthBar = bar;
            go.AddComponent<CreatureAnimator>();
            go.AddComponent<CreatureMovement>();
            go.AddComponent<CreatureController>();
            Ui.Set(go.AddComponent<CreatureInteraction>(), "targetFX", Ui.Text(go.transform, "TargetFX", "Target", false).gameObject);
        }
    }
}
