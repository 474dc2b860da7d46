using Networkshared.Dtos.ServerClient.Player.CharacterCreation;
using UnityEngine;
using UnityEngine.UI;

// A row of color swatches.  Every swatch is the same sprite, tinted, and the
// selected one is shown by a frame around it.
public class SkinColorPicker : MonoBehaviour
{
    static readonly Color SelectedFrameColor = Color.white;
    static readonly Color HiddenFrameColor = new Color(1f, 1f, 1f, 0f);

    /// <summary>
    /// The frame shows this much around each swatch, on every side.
    /// </summary>
    const float FrameWidth = 3f;

    Image[] _frames;
    Image[] _swatches;
    int _selected;

    // Reported only for the player's own choice.
    public event System.Action<int> OnColorChanged;

    public int Selected
    {
        get { return _selected; }
    }

    // Builds the picker inside `parent`, centered on `position`.  `gap` is the
    // space between two swatches.
    public static SkinColorPicker Create(
        RectTransform parent,
        string name,
        Vector2 position,
        Sprite sprite,
        Color32[] colors,
        float swatchSize,
        float gap)
    {
        int count = colors.Length;

        var root = new GameObject(name, typeof(RectTransform));
        root.layer = parent.gameObject.layer;

        var rootRect = (RectTransform)root.transform;
        rootRect.SetParent(parent, false);

        rootRect.anchorMin = new Vector2(0.5f, 0.5f);
        rootRect.anchorMax = new Vector2(0.5f, 0.5f);
        // Five swatches of 40 with a gap of 8 give 232, plus 6 for the frame: 238 × 46.
        rootRect.sizeDelta = new Vector2(
            RowWidth(count, swatchSize, gap) + FrameWidth * 2f,
            swatchSize + FrameWidth * 2f
        );
        rootRect.anchoredPosition = position;

        var picker = root.AddComponent<SkinColorPicker>();
        picker._frames = new Image[count];
        picker._swatches = new Image[count];

        for (int i = 0; i < count; i++)
        {
            // A copy per iteration. Capturing i would make every button report count.
            int index = i;

            var frameObject = new GameObject(
                "Color " + i,
                typeof(RectTransform)
            );
            frameObject.layer = root.layer;

            var frameRect = (RectTransform)frameObject.transform;
            frameRect.SetParent(rootRect, false);
            // The swatch's size plus the frame's width on each side.
            frameRect.sizeDelta = new Vector2(
                swatchSize + FrameWidth * 2f,
                swatchSize + FrameWidth * 2f
            );
            // With the same numbers the centers fall at -96, -48, 0, 48 and 96.
            frameRect.anchoredPosition = new Vector2(
                SwatchX(i, count, swatchSize, gap),
                0f
            );

            // Hidden by zero alpha rather than disabled. Only the swatch takes clicks.
            picker._frames[i] = AddImage(frameObject, sprite, HiddenFrameColor);
            picker._frames[i].raycastTarget = false;

            var swatchObject = new GameObject("Swatch", typeof(RectTransform));
            swatchObject.layer = root.layer;

            var swatchRect = (RectTransform)swatchObject.transform;
            swatchRect.SetParent(frameRect, false);
            swatchRect.sizeDelta = new Vector2(swatchSize, swatchSize);

            var swatchImage = AddImage(swatchObject, sprite, colors[i]);
            picker._swatches[i] = swatchImage;

            var button = swatchObject.AddComponent<Button>();
            button.targetGraphic = swatchImage;
            button.onClick.AddListener(() => picker.Select(index, true));
        }

        // Selection is silent.
        picker.Select(0, false);
        return picker;
    }

    // Moves the frame and, when `notify` is set, reports the clamped index.
    public void Select(int index, bool notify)
    {
        _selected = CharacterSkin.OrDefault(index, _frames.Length);

        for (int i = 0; i < _frames.Length; i++)
        {
            _frames[i].color = i == _selected
                ? SelectedFrameColor
                : HiddenFrameColor;
        }

        // Fires even when the same swatch is chosen again.
        if (notify && OnColorChanged != null)
        {
            OnColorChanged(_selected);
        }
    }

    // Recolors one swatch's own image; the frame is a separate image and is
    // untouched.
    public void SetSwatchColor(int index, Color32 color)
    {
        // An out-of-range index is ignored.
        if (_swatches == null || index < 0 || index >= _swatches.Length)
        {
            return;
        }

        _swatches[index].color = color;
    }

    // The row's visible width: `count` swatches and `count - 1` gaps.
    public static float RowWidth(int count, float size, float gap)
    {
        // No swatches gives 0 rather than a negative gap.
        if (count <= 0)
        {
            return 0f;
        }

        return count * size + (count - 1) * gap;
    }

    // The horizontal center of swatch `index` inside a row of `count`, relative
    // to the row's middle: the row centered, each swatch one cell and one
    // `gap` apart.
    public static float SwatchX(int index, int count, float size, float gap)
    {
        return -RowWidth(count, size, gap) / 2f
            + size / 2f
            + index * (size + gap);
    }

    // Used for every swatch and frame alike; sliced when the sprite has a
    // border.
    static Image AddImage(GameObject target, Sprite sprite, Color color)
    {
        var image = target.AddComponent<Image>();
        image.sprite = sprite;
        // Sliced only when the sprite has a border to slice by.
        image.type = sprite != null && sprite.border != Vector4.zero
            ? Image.Type.Sliced
            : Image.Type.Simple;
        image.color = color;
        return image;
    }
}
