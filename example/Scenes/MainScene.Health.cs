// Scene 01_Main's health part as the editor holds it (Unity can't be had here): UIManager under
// Managers, and on the canvas its health and mana bars, the stat texts, its panels (shut at start;
// the inventory and equipment ones are the items' panels) and the HUD buttons wired in the Inspector
// to its OpenClosePanel methods.
using UnityEngine;
using UnityEngine.UI;

namespace Renredor.Example
{
    public static partial class MainScene
    {
        static partial void BuildHealth(Roots r)
        {
            var ui = new GameObject("UIManager").AddComponent<UIManager>();
            ui.transform.SetParent(r.Managers, false);
            Transform hud = Ui.Object("HUD", r.Canvas.transform).transform;
            ui.healthSlider = Ui.Slider(hud, "Health - Slider", out ui.healthFillImage);
            ui.healthGradient = Fade(Color.red, Color.green);
            Ui.Set(ui, "healthTMP", Ui.Text(hud, "Health - TMP", ""));
            ui.manaSlider = Ui.Slider(hud, "Mana - Slider", out ui.manaFillImage);
            ui.manaGradient = Fade(Color.gray, Color.blue);
            Ui.Set(ui, "manaTMP", Ui.Text(hud, "Mana - TMP", ""));
            // The player's walking speed until something (boots) changes it: PlayerMovement's moveSpeed.
            Ui.Set(ui, "speed", 2f);

            Transform stats = Window(ui, "panelStats", r, "Stats").transform;
            Stat(ui, "statCurrentExperienceTMP", stats, "Experience");
            Stat(ui, "statTotalExperienceTMP", stats, "Total Experience");
            Stat(ui, "statLevelTMP", stats, "Level");
            Stat(ui, "statExperienceRequiredNextLevelTMP", stats, "Next Level");
            Stat(ui, "statSpeedTMP", stats, "Speed");
            Window(ui, "panelStore", r, "Store");
            Window(ui, "panelLogout", r, "Logout");
            GameObject dead = Window(ui, "panelDead", r, "Dead", "You died.");
            Ui.Button(dead.transform, "OK - Button", "OK", ui, nameof(UIManager.OpenClosePanelDead));

            Ui.Button(hud, "Stats - Button", "Stats", ui, nameof(UIManager.OpenClosePanelStats));
            Ui.Button(hud, "Inventory - Button", "Inventory", ui, nameof(UIManager.OpenClosePanelInventary));
            Ui.Button(hud, "Set - Button", "Set", ui, nameof(UIManager.OpenClosePanelSet));
            Ui.Button(hud, "Store - Button", "Store", ui, nameof(UIManager.OpenClosePanelStore));
            Ui.Button(hud, "Exit - Button", "Exit", ui, nameof(UIManager.OpenClosePanelLogout));
        }

        /// <summary>A panel of UIManager's, shut, with its title and a line of text.</summary>
        private static GameObject Window(UIManager ui, string field, Roots r, string title, string text = null)
        {
            GameObject panel = Ui.Panel(r.Canvas.transform, title + " - Window", false);
            Ui.Text(panel.transform, "Title - TMP", title);
            if (text != null) Ui.Text(panel.transform, "Text - TMP", text);
            Ui.Set(ui, field, panel);
            return panel;
        }

        /// <summary>A stat's name and, beside it, the text UIManager writes its value into.</summary>
        private static void Stat(UIManager ui, string field, Transform panel, string label)
        {
            Transform row = Ui.Object(label, panel).transform;
            Ui.Text(row, "Label - TMP", label + ":");
            Ui.Set(ui, field, Ui.Text(row, "Value - TMP", ""));
        }
    }
}
