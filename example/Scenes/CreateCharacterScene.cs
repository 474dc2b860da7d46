// Scene 01_CreateCharacter as the editor holds it (Unity can't be had here): the creation form
// and blank preview models (missing art), each with only what CharacterSkin.Apply recolours.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Renredor.Example
{
    public static class CreateCharacterScene
    {
        private static GameObject _male, _female;

        public static void Build()
        {
            Canvas canvas = Ui.Canvas();
            var manager = new GameObject("CharacterCreationManager").AddComponent<CharacterCreationManager>();
            Transform f = Ui.Panel(canvas.transform, "Create Character Panel").transform;
            Ui.Text(f, "Title - TMP", "Create your character");
            Ui.Text(f, "Name - TMP", "Name");
            Ui.Set(manager, "nameInputField", Ui.Input(f, "Name", "3 to 15 letters"));
            Ui.Text(f, "Gender - TMP", "Gender");
            GameObject genders = Ui.Object("Gender", f);
            var group = genders.AddComponent<ToggleGroup>();
            // No gender is chosen at first, and the chosen one can be switched off again.
            group.allowSwitchOff = true;
            Ui.Toggle(genders.transform, "Male", "Male", group);
            Ui.Toggle(genders.transform, "Female", "Female", group);
            Ui.Set(manager, "genderToggleGroup", group);
            Button create = Ui.Button(f, "Create - Button", "Create");
            Ui.Set(manager, "createButton", create);
            Ui.Set(manager, "_createButtonText", create.GetComponentInChildren<TextMeshProUGUI>());
            Ui.Set(manager, "errorMessage", Ui.Text(f, "Error - TMP", ""));
            Ui.Button(f, "Back - Button", "Back", manager, nameof(CharacterCreationManager.CharacterList));
            GameObject loading = Ui.Panel(canvas.transform, "Loading", false);
            Ui.Text(loading.transform, "Loading - TMP", "Creating your character...");
            Ui.Set(manager, "_loadingUI", loading);
            Ui.Set(manager, "malePreviewPrefab", _male ??= Model("Male Model"));
            Ui.Set(manager, "femalePreviewPrefab", _female ??= Model("Female Model"));
            Ui.EventSystem();
        }

        /// <summary>A blank figure: a skinned renderer with an empty mesh of a body's size and a blank 256x1 palette.</summary>
        private static GameObject Model(string name) => Host.Prefab(name, go =>
        {
            var renderer = go.AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMesh = new Mesh { name = name, bounds = new Bounds(Vector3.up, new Vector3(0.6f, 2f, 0.4f)) };
            renderer.sharedMaterial = new Material { mainTexture = new Texture2D(256, 1) { name = name + " palette" } };
        });
    }
}
