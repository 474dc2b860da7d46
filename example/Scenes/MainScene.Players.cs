// Scene 01_Main's players as the editor holds them (Unity can't be had here): the player prefab that
// PlayersManager spawns under PlayesContainer, the manager itself and the main screen's buttons.
using Renredor.Main;
using UnityEngine;
using UnityEngine.UI;

namespace Renredor.Example
{
    public static partial class MainScene
    {
        /// <summary>
        /// The player prefab is cached: ??= builds it only while the field is null, so later Build
        /// calls reuse the same prefab.
        /// </summary>
        private static GameObject _player;

        static partial void BuildPlayers(Roots r)
        {
            var players = new GameObject("PlayersManager").AddComponent<PlayersManager>();
            players.transform.SetParent(r.Managers, false);
            Ui.Set(players, "_playerPrefab", _player ??= Host.Prefab("Player", BuildPlayer));
            // PlayesContainer is the roots' field as it is spelled there.
            Ui.Set(players, "_playersContainer", r.PlayesContainer);

            // MainUI's logout and experience buttons and its TopPlayers object are given to it by
            // field name and get no listeners here.
            GameObject screen = Ui.Object("MainUI", r.Canvas.transform);
            var main = screen.AddComponent<MainUI>();
            Ui.Set(main, "_logoutButton", Ui.Button(screen.transform, "Logout - Button", "Logout"));
            Ui.Set(main, "_ExperienceButton", Ui.Button(screen.transform, "Experience - Button", "Experience"));
            Ui.Set(main, "_topPlayersContainer", Ui.Object("TopPlayers", screen.transform));
        }

        /// <summary>
        /// The player: its origin a unit over its soles, a body box on the Character layer, a blank
        /// humanoid model (a "Head" bone), the bars facing the camera and the vision box around it.
        /// </summary>
        private static void BuildPlayer(GameObject go)
        {
            go.tag = "Character";
            go.layer = LayerMask.NameToLayer("Character");
            go.AddComponent<Rigidbody>();
            go.AddComponent<Animator>();
            var body = go.AddComponent<BoxCollider>();
            // The box spans y from -0.1 - 0.9 = -1.0 to -0.1 + 0.9 = 0.8. Its bottom is the soles,
            // one unit under the origin.
            body.center = new Vector3(0f, -0.1f, 0f);
            body.size = new Vector3(0.6f, 1.8f, 0.6f);
            go.AddComponent<PlayerId>();
            GameObject model = new GameObject("Model");
            model.transform.SetParent(go.transform, false);
            model.AddComponent<SkinnedMeshRenderer>();
            // Head is created as a direct child of Model, so Find("Head") on the model's transform
            // reaches it. This places the head 0.6 above the model's origin.
            new GameObject("Head").transform.SetParent(model.transform, false);
            model.transform.Find("Head").localPosition = new Vector3(0f, 0.6f, 0f);

            GameObject bars = Ui.Object("Bars", go.transform);
            // At 1.3 the bars sit 0.5 above the body box's top at 0.8.
            bars.transform.localPosition = new Vector3(0f, 1.3f, 0f);
            bars.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            bars.AddComponent<LookAtCamera>();
            GameObject nameBar = Ui.Object("NameBar", bars.transform);
            nameBar.AddComponent<NameBar>();
            Ui.Set(go.AddComponent<CharacterName>(), "_username", Ui.Text(nameBar.transform, "Name - TMP", ""));
            // The health and mana bars are built by the helpers below under the same Bars canvas,
            // so they share its camera-facing LookAtCamera.
            go.AddComponent<CharacterHealth>().healthBar = HealthBarOf(bars.transform);
            go.AddComponent<CharacterMana>().manaBar = ManaBarOf(bars.transform);
            go.AddComponent<CharacterExperience>();
            go.AddComponent<CharacterAttack>();
            go.AddComponent<PlayerAnimator>();
            go.AddComponent<PlayerMovement>();
            go.AddComponent<Character>();

            GameObject vision = new GameObject("VisionTrigger");
            vision.transform.SetParent(go.transform, false);
            var box = vision.AddComponent<BoxCollider>();
            box.isTrigger = true;
            // The trigger spans y -0.9 to 3.1 (1.1 ± 2) and 2 units either way in x and z around
            // the player, starting 0.1 above the soles.
            box.center = new Vector3(0f, 1.1f, 0f);
            box.size = new Vector3(4f, 4f, 4f);
            vision.AddComponent<VisionTriggerHandler>();
        }

        /// <summary>
        /// HealthBar's fields are set by name through Ui.Set, whereas ManaBarOf assigns ManaBar's
        /// fields directly.
        /// </summary>
        private static HealthBar HealthBarOf(Transform bars)
        {
            Slider slider = Ui.Slider(bars, "HealthBar", out Image fill);
            var bar = slider.gameObject.AddComponent<HealthBar>();
            Ui.Set(bar, "slider", slider);
            Ui.Set(bar, "gradient", Fade(Color.red, Color.green));
            Ui.Set(bar, "fill", fill);
            return bar;
        }

        private static ManaBar ManaBarOf(Transform bars)
        {
            Slider slider = Ui.Slider(bars, "ManaBar", out Image fill);
            var bar = slider.gameObject.AddComponent<ManaBar>();
            bar.slider = slider;
            bar.gradient = Fade(Color.gray, Color.blue);
            bar.fill = fill;
            return bar;
        }

        /// <summary>
        /// Fade puts the empty colour at 0 and the full colour at 1, fully opaque at both ends. For
        /// example, Fade(Color.red, Color.green) blends to (0.5, 0.5, 0) at 0.5.
        /// </summary>
        private static Gradient Fade(Color empty, Color full)
        {
            var g = new Gradient();
            g.SetKeys(new[] { new GradientColorKey(empty, 0f), new GradientColorKey(full, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
            return g;
        }
    }
}
