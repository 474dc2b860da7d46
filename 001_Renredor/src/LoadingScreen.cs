using Networkshared.Packets.ServerClient;
using Renredor.Client.PacketHandlers;
using UnityEngine;

/// <summary>
/// The character screen's loading panel. Entering the world hides the character panel and shows
/// this one over the whole screen; a refusal from the server brings the character panel back.
/// </summary>
public class LoadingScreen : MonoBehaviour
{
    [SerializeField] private GameObject characterPanel;
    [SerializeField] private GameObject loadingPanel;

    private void OnEnable()
    {
        OnCharacterSelectionHandler.OnCharacterSelectionRejected += Reopen;
    }

    private void OnDisable()
    {
        OnCharacterSelectionHandler.OnCharacterSelectionRejected -= Reopen;
    }

    /// <summary>Hides the character panel of the screen under root and returns its loading screen, or null.</summary>
    public static LoadingScreen CloseCharacterPanel(Transform root)
    {
        LoadingScreen screen = root.GetComponentInChildren<LoadingScreen>(true);
        if (screen == null)
        {
            Debug.LogWarning("No LoadingScreen under " + root.name + ".");
            return null;
        }
        screen.characterPanel.SetActive(false);
        return screen;
    }

    public void OpenLoadingPanel()
    {
        loadingPanel.SetActive(true);
    }

    /// <summary>Makes the loading panel fill the screen and sit over everything else.</summary>
    public void ValidateLoadingFull()
    {
        if (loadingPanel.transform is RectTransform rect)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }
        loadingPanel.transform.SetAsLastSibling();
    }

    private void Reopen(Net_OnCharacterSelection message)
    {
        loadingPanel.SetActive(false);
        characterPanel.SetActive(true);
    }
}
