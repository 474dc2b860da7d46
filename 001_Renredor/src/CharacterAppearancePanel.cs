using TMPro;
using UnityEngine;

// The look of the character being created: the turning preview and a row of swatches each for
// skin, hair and eyes.  Every pick recolors the preview.
public class CharacterAppearancePanel : MonoBehaviour
{
    const float SwatchSize = 40f;
    const float SwatchGap = 8f;
    const float RowStep = 56f;
    static readonly Vector2 PreviewSize = new Vector2(300f, 360f);

    CharacterPreview _preview;
    SkinColorPicker _skin;
    SkinColorPicker _hair;
    SkinColorPicker _eyes;

    public int SkinColor => _skin.Selected;
    public int HairColor => _hair.Selected;
    public int EyeColor => _eyes.Selected;

    // Builds the panel inside `parent`: the preview, then the three rows under it.  `frame` is
    // the swatches' sprite; `font` and `frame` may be null.
    public static CharacterAppearancePanel Create(
        RectTransform parent,
        GameObject malePreviewPrefab,
        GameObject femalePreviewPrefab,
        TMP_FontAsset font,
        Sprite frame)
    {
        var root = new GameObject("CharacterAppearance", typeof(RectTransform));
        root.layer = parent.gameObject.layer;
        var rootRect = (RectTransform)root.transform;
        rootRect.SetParent(parent, false);

        var panel = root.AddComponent<CharacterAppearancePanel>();
        panel._preview = CharacterPreview.Create(
            rootRect, PreviewSize, new Vector2(0f, 200f),
            malePreviewPrefab, femalePreviewPrefab, font, "Choose a gender to see your character.");
        panel._skin = panel.AddRow("Skin", 0, frame, CharacterSkin.SkinSwatchColors());
        panel._hair = panel.AddRow("Hair", 1, frame, CharacterSkin.HairSwatchColors());
        panel._eyes = panel.AddRow("Eyes", 2, frame, CharacterSkin.EyeSwatchColors());
        return panel;
    }

    SkinColorPicker AddRow(string rowName, int row, Sprite frame, Color32[] colors)
    {
        SkinColorPicker picker = SkinColorPicker.Create(
            (RectTransform)transform, rowName, new Vector2(0f, -row * RowStep),
            frame, colors, SwatchSize, SwatchGap);
        picker.OnColorChanged += _ => Recolor();
        return picker;
    }

    void Recolor()
    {
        // The panel has one hair pick, used for both hair groups.
        _preview.SetLook(SkinColor, HairColor, HairColor, EyeColor);
    }

    // Swaps the preview to this gender's model and re-spins it.
    public void ShowGender(string gender)
    {
        _preview.ShowGender(gender);
    }
}
