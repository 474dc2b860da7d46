// Scene 01_Characters as the editor holds it (Unity can't be had here): the character list, its
// card prefabs and the loading panel shown on entering the world.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Renredor.Example
{
    public static class CharactersScene
    {
        private static CharacterCard _cardPrefab;
        private static CreateCharacterCard _createCardPrefab;

        public static void Build()
        {
            Canvas canvas = Ui.Canvas();
            GameObject panel = Ui.Panel(canvas.transform, "Character Panel");
            Transform p = panel.transform;
            Ui.Text(p, "Title - TMP", "Choose your character");
            Transform cards = Ui.Object("Characters", p).transform;
            GameObject loading = Ui.Panel(canvas.transform, "Loading", false);
            Ui.Text(loading.transform, "Loading - TMP", "Entering the world...");
            var screen = canvas.gameObject.AddComponent<LoadingScreen>();
            Ui.Set(screen, "characterPanel", panel);
            Ui.Set(screen, "loadingPanel", loading);

            var manager = new GameObject("CharacterSelectManager").AddComponent<CharacterSelectManager>();
            Ui.Set(manager, "characterCardPrefab", _cardPrefab ??= CardPrefab());
            Ui.Set(manager, "createCharacterCardPrefab", _createCardPrefab ??= CreateCardPrefab());
            Ui.Set(manager, "panelContainer", cards);
            Ui.Set(manager, "charactersToSelect", new List<CharacterSelect>());
            Ui.Button(p, "Enter - Button", "Enter", manager, nameof(CharacterSelectManager.LogInCharacter));
            Ui.Button(p, "Create - Button", "Create", manager, nameof(CharacterSelectManager.CreateCharacterCard));
            Ui.EventSystem();
        }

        /// <summary>A card: its toggle on the root, the name text first so it labels the toggle.</summary>
        private static CharacterCard CardPrefab() => Host.Prefab("CharacterCard", go =>
        {
            var toggle = go.AddComponent<Toggle>();
            toggle.targetGraphic = go.AddComponent<Image>();
            var card = go.AddComponent<CharacterCard>();
            Ui.Set(card, "characterName", Ui.Text(go.transform, "Name - TMP", ""));
            Ui.Set(card, "characterGender", Ui.Text(go.transform, "Gender - TMP", ""));
            Ui.Set(card, "characterLevel", Ui.Text(go.transform, "Level - TMP", ""));
            Ui.Set(card, "characterToggle", toggle);
            go.AddComponent<NamedAfterCharacter>();
        }).GetComponent<CharacterCard>();

        private static CreateCharacterCard CreateCardPrefab() => Host.Prefab("CreateCharacterCard", go =>
        {
            var card = go.AddComponent<CreateCharacterCard>();
            Button button = Ui.Button(go.transform, "New Character - Button", "New character");
            Ui.Set(card, "_createCharacterButton", button);
            Ui.Set(card, "_createCharacterText", button.GetComponentInChildren<TextMeshProUGUI>());
        }).GetComponent<CreateCharacterCard>();
    }

    /// <summary>
    /// Stand-in for the player's eyes (Unity can't be had here): names a card after the character
    /// it shows, so the console's `click Aldara` picks the card a player would click.
    /// </summary>
    public sealed class NamedAfterCharacter : MonoBehaviour
    {
        private void Start() => name = GetComponent<CharacterCard>().CharacterSelect?.name ?? name;
    }
}
