using Networkshared.Dtos.ServerClient.Player.CharacterCreation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The character being created, turning in sight.  An orthographic camera on a
// stage far away from the scene renders the model into a texture that a
// RawImage shows; until a gender is chosen a hint is shown instead.
public class CharacterPreview : MonoBehaviour
{
    // Slowly, so the face reads as much as the figure.
    const float TurnSpeed = 30f;

    /// <summary>
    /// Leaves 10% of headroom around the model; see OrthographicSizeFor.
    /// </summary>
    const float FrameMargin = 1.1f;

    /// <summary>
    /// A 300×200 target gets a 600×400 texture, drawn back at the target's size.
    /// </summary>
    const int TextureScale = 2;

    static readonly Vector3 StagePosition = new Vector3(0f, -1000f, 0f);
    static readonly Color HintColor = new Color(1f, 1f, 1f, 0.7f);

    GameObject _malePrefab;
    GameObject _femalePrefab;

    RawImage _image;
    TextMeshProUGUI _hint;
    RenderTexture _texture;

    GameObject _stage;
    Camera _camera;

    GameObject _male;
    GameObject _female;
    GameObject _shown;

    int _skin;
    int _hair;
    int _hair2;
    int _eyes;

    // Builds the preview inside `parent`.  `size` is the target rectangle: the
    // render texture is rendered at TextureScale times it and shown at 1x.
    // `position` is its center's place in `parent`'s space.
    public static CharacterPreview Create(
        RectTransform parent,
        Vector2 size,
        Vector2 position,
        GameObject malePrefab,
        GameObject femalePrefab,
        TMP_FontAsset font,
        string hintText)
    {
        var root = new GameObject(
            "CharacterPreview",
            typeof(RectTransform)
        );
        // Same layer as the parent, so whatever draws the parent draws this too.
        root.layer = parent.gameObject.layer;

        var rootRect = (RectTransform)root.transform;
        rootRect.SetParent(parent, false);

        // Anchored at the middle, pivot at the middle: the position is where
        // its center settles.
        rootRect.anchorMin = new Vector2(0.5f, 0.5f);
        rootRect.anchorMax = new Vector2(0.5f, 0.5f);
        rootRect.sizeDelta = size;
        rootRect.anchoredPosition = position;

        var panel = root.AddComponent<CharacterPreview>();
        panel._malePrefab = malePrefab;
        panel._femalePrefab = femalePrefab;

        panel._texture = new RenderTexture(
            Mathf.RoundToInt(size.x) * TextureScale,
            Mathf.RoundToInt(size.y) * TextureScale,
            16,
            RenderTextureFormat.ARGB32,
            RenderTextureReadWrite.sRGB
        );
        panel._texture.name = "CharacterPreview";

        panel._image = root.AddComponent<RawImage>();
        panel._image.texture = panel._texture;
        // Clicks pass through to the controls beneath.
        panel._image.raycastTarget = false;

        var hintObject = new GameObject(
            "Hint - TMP",
            typeof(RectTransform)
        );
        hintObject.layer = root.layer;

        var hintRect = (RectTransform)hintObject.transform;
        hintRect.SetParent(rootRect, false);
        hintRect.anchorMin = Vector2.zero;
        hintRect.anchorMax = Vector2.one;
        hintRect.offsetMin = new Vector2(16f, 0f);
        hintRect.offsetMax = new Vector2(-16f, 0f);

        panel._hint = hintObject.AddComponent<TextMeshProUGUI>();
        if (font != null)
        {
            panel._hint.font = font;
        }
        panel._hint.text = hintText;
        panel._hint.fontSize = 20f;
        panel._hint.alignment = TextAlignmentOptions.Center;
        panel._hint.enableWordWrapping = true;
        panel._hint.color = HintColor;
        panel._hint.raycastTarget = false;

        // Everything the preview shows lives here, far away.
        panel._stage = new GameObject("CharacterPreview - Stage");
        // A scene root, not under the UI. OnDestroy therefore destroys it explicitly, along with
        // the camera and models under it.
        panel._stage.transform.position = StagePosition;

        var cameraObject = new GameObject("CharacterPreview - Camera");
        cameraObject.transform.SetParent(panel._stage.transform, false);
        panel._camera = cameraObject.AddComponent<Camera>();
        panel._camera.clearFlags = CameraClearFlags.SolidColor;
        // Transparent: the parts the model does not cover show the parent
        // behind them.
        panel._camera.backgroundColor = new Color(0f, 0f, 0f, 0f);
        panel._camera.orthographic = true;
        panel._camera.allowHDR = false;
        panel._camera.allowMSAA = false;
        // Renders into the texture instead of the screen.
        panel._camera.targetTexture = panel._texture;

        // Starts with no model, showing the hint.
        panel.ShowGender(null);
        return panel;
    }

    /// <summary>
    /// Anything but "male" or "female" (trimmed, any case) hides both models and shows the hint,
    /// null and empty included. Each model is built once on first use and then reused. A missing
    /// prefab leaves it null, so the next call tries again.
    /// </summary>
    public void ShowGender(string gender)
    {
        bool male = IsMale(gender);
        bool female = !male && IsFemale(gender);

        GameObject next = null;

        if (male)
        {
            if (_male == null)
            {
                _male = BuildModel(_malePrefab);
            }
            next = _male;
        }
        else if (female)
        {
            if (_female == null)
            {
                _female = BuildModel(_femalePrefab);
            }
            next = _female;
        }

        if (_male != null)
        {
            _male.SetActive(next == _male);
        }
        if (_female != null)
        {
            _female.SetActive(next == _female);
        }

        _shown = next;

        if (next != null)
        {
            // Faces front again on every switch. Colors are reapplied and the camera reframed.
            next.transform.localRotation = Quaternion.identity;
            CharacterSkin.Apply(next, _skin, _hair, _hair2, _eyes);
            Frame(next);
        }

        // Nothing is rendered while no model is showing.
        _image.enabled = next != null;
        _camera.enabled = next != null;
        _hint.gameObject.SetActive(next == null);
    }

    // Recolors the one that is showing; the colors are kept so a model built
    // later gets them too.
    public void SetLook(int skinColor, int hairColor, int hairColor2, int eyeColor)
    {
        _skin = skinColor;
        _hair = hairColor;
        _hair2 = hairColor2;
        _eyes = eyeColor;

        if (_shown != null)
        {
            CharacterSkin.Apply(_shown, _skin, _hair, _hair2, _eyes);
        }
    }

    public static bool IsMale(string gender)
    {
        return string.Equals(
            gender?.Trim(),
            "male",
            System.StringComparison.OrdinalIgnoreCase
        );
    }

    public static bool IsFemale(string gender)
    {
        return string.Equals(
            gender?.Trim(),
            "female",
            System.StringComparison.OrdinalIgnoreCase
        );
    }

    void Update()
    {
        if (_shown != null)
        {
            // Turns about the world vertical at 30° a second, one full turn in 12 s. It uses
            // scaled time, so a zero time scale halts it.
            _shown.transform.Rotate(
                0f,
                TurnSpeed * Time.deltaTime,
                0f,
                Space.World
            );
        }
    }

    void OnDestroy()
    {
        if (_camera != null)
        {
            // Detached before the texture is released, so the camera is not left pointing at a
            // destroyed target.
            _camera.targetTexture = null;
        }
        if (_texture != null)
        {
            _texture.Release();
            Destroy(_texture);
        }
        if (_stage != null)
        {
            Destroy(_stage);
        }
    }

    GameObject BuildModel(GameObject prefab)
    {
        if (prefab == null)
        {
            Debug.LogWarning(
                "[CharacterPreview] Falta el prefab del jugador en CharacterCreationManager (escena 01_CreateCharacter): no se puede enseñar el personaje."
            );
            return null;
        }

        var holder = new GameObject(prefab.name + " - Preview");
        // The holder is inactive while the prefab is copied in, so the copy's scripts never Awake
        // before RemoveGameplay strips them.
        holder.SetActive(false);
        holder.transform.SetParent(_stage.transform, false);

        GameObject model = Object.Instantiate(prefab, holder.transform);

        model.transform.localPosition = Vector3.zero;
        model.transform.localRotation = Quaternion.identity;

        RemoveGameplay(model);

        Animator animator = model.GetComponent<Animator>();
        if (animator != null)
        {
            // No root motion, so animations cannot carry the model out of frame. AlwaysAnimate
            // keeps it animating whatever culling decides.
            animator.applyRootMotion = false;
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        }

        holder.SetActive(true);
        return holder;
    }

    // The preview must do nothing in the scene it appears in.  The pass repeats
    // because a script must not be removed while another one still requires it.
    static void RemoveGameplay(GameObject model)
    {
        // Up to five passes, each listing afresh what is left; a script still required after that
        // stays. DestroyImmediate is used because Destroy waits for the frame's end, and the next
        // pass would list the same scripts again.
        for (int pass = 0; pass < 5; pass++)
        {
            MonoBehaviour[] scripts = model.GetComponentsInChildren<MonoBehaviour>(true);
            if (scripts.Length == 0)
            {
                break;
            }

            for (int i = scripts.Length - 1; i >= 0; i--)
            {
                MonoBehaviour script = scripts[i];
                if (script == null)
                {
                    continue;
                }

                if (!IsRequiredByAnother(script))
                {
                    Object.DestroyImmediate(script);
                }
            }
        }

        // Physics goes too, so the model neither falls nor collides.
        foreach (Rigidbody rb in model.GetComponentsInChildren<Rigidbody>(true))
        {
            Object.DestroyImmediate(rb);
        }
        foreach (Collider collider in model.GetComponentsInChildren<Collider>(true))
        {
            Object.DestroyImmediate(collider);
        }
    }

    // A component another script requires must stay, or that script is destroyed
    // with it.
    static bool IsRequiredByAnother(Component component)
    {
        // Only components on the same GameObject are checked. Inherited RequireComponent
        // attributes count, and a requirement on a base type also keeps its subclasses.
        System.Type type = component.GetType();
        Component[] all = component.GetComponents<Component>();

        foreach (Component other in all)
        {
            if (other == null || other == component)
            {
                continue;
            }

            object[] attributes = other.GetType().GetCustomAttributes(
                typeof(RequireComponent),
                true
            );
            foreach (RequireComponent require in attributes)
            {
                if (Requires(require.m_Type0, type)
                    || Requires(require.m_Type1, type)
                    || Requires(require.m_Type2, type))
                {
                    return true;
                }
            }
        }
        return false;
    }

    static bool Requires(System.Type required, System.Type type)
    {
        return required != null && required.IsAssignableFrom(type);
    }

    void Frame(GameObject model)
    {
        SkinnedMeshRenderer[] renderers = model.GetComponentsInChildren<SkinnedMeshRenderer>();
        if (renderers.Length == 0)
        {
            return;
        }

        // Union of world-space bounds. A model with no skinned mesh keeps the previous framing.
        Bounds bounds = renderers[0].bounds;
        for (int i = 1; i < renderers.Length; i++)
        {
            bounds.Encapsulate(renderers[i].bounds);
        }

        // Big enough for the clip to keep the whole of it, whichever way the
        // model turns, and for the near clip to stay clear of it.
        float distance = Mathf.Max(10f, bounds.extents.magnitude * 3f);

        // The camera sits on the +Z side looking back. An extents magnitude of 2 gives 6, raised
        // to 10. A magnitude of 4 gives 12, with a far clip of 24.
        _camera.transform.position = bounds.center + Vector3.forward * distance;
        _camera.transform.LookAt(bounds.center);
        _camera.nearClipPlane = 0.1f;
        _camera.farClipPlane = distance * 2f;
        _camera.orthographicSize = OrthographicSizeFor(bounds.size.y);
    }

    // Half the model's height, loosened by FrameMargin.
    public static float OrthographicSizeFor(float modelHeight)
    {
        // Only height is fitted. A 2-high model gives 1.1, so 2.2 units show vertically.
        return modelHeight * 0.5f * FrameMargin;
    }
}
