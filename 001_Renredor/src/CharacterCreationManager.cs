/*
 * Drives the character creation screen. It cleans the typed name, reads the gender from the
 * selected toggle's label, and enables the create button only while both pass the length and
 * non-empty checks. A valid click starts a coroutine that connects to the server, waits up to
 * connectTimeout seconds, and sends a reliable, ordered create request with the appearance panel's
 * colors. The server's answer comes back through the OnCreateCharacterHandler event, which either
 * shows its message as an error or loads the character list scene.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Renredor.Client.PacketHandlers;
using LiteNetLib;
using Networkshared.Packets.ClientServer;
using Proyect_Syvetec.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CharacterCreationManager : MonoBehaviour
{
    private string _username = string.Empty;
    private string _gender = string.Empty;

    private int minNameLength = 3;
    private int maxNameLength = 15;

    [SerializeField]
    private TMP_InputField nameInputField;

    [SerializeField]
    private ToggleGroup genderToggleGroup;

    [SerializeField]
    private Button createButton;

    [SerializeField]
    private TextMeshProUGUI _createButtonText;

    [SerializeField]
    private GameObject _loadingUI;

    [SerializeField]
    private TextMeshProUGUI errorMessage;

    [SerializeField]
    private GameObject malePreviewPrefab;

    [SerializeField]
    private GameObject femalePreviewPrefab;

    // How long to wait for the server connection before giving up, so a dead
    // server shows an error instead of leaving the loading UI on forever.
    private float connectTimeout = 10f;

    private CharacterAppearancePanel _appearance;

    void Start()
    {
        // Starts disabled because the name and gender are both empty until the player fills them.
        createButton.interactable = false;

        nameInputField.onValueChanged.AddListener(OnUsernameValueChanged);

        foreach (var toggle in
            genderToggleGroup.GetComponentsInChildren<Toggle>()
        )
        {
            // The toggle's new value is ignored and the group's active toggle is read instead, so
            // turning one off and another on still ends with the right gender.
            toggle.onValueChanged.AddListener(
                (bool value) => OnGenderToggleChanged()
            );
            Debug.Log(toggle.gameObject.name);
        }

        if (createButton != null)
        {
            createButton.onClick.AddListener(OnCreateCharacterButtonClick);
        }
        else
        {
            Debug.LogError("CreateCharacter button is not assigned!");
        }

        errorMessage.gameObject.SetActive(false);
        // Unsubscribed in OnDestroy, so a reply that arrives after this screen is gone is not
        // delivered to it.
        OnCreateCharacterHandler.OnCreateCharacter += RefreshCreateCharacter;

        Toggle genderToggle = genderToggleGroup.GetComponentInChildren<Toggle>();
        Image frameSource = genderToggle != null
            ? genderToggle.targetGraphic as Image
            : null;
        // The panel is built next to the create button and borrows its font and the gender
        // toggle's sprite; every later use checks it for null.
        _appearance = CharacterAppearancePanel.Create(
            (RectTransform)createButton.transform.parent,
            malePreviewPrefab,
            femalePreviewPrefab,
            _createButtonText != null ? _createButtonText.font : null,
            frameSource != null ? frameSource.sprite : null
        );
        if (_appearance != null)
        {
            _appearance.ShowGender(_gender);
        }
    }

    void OnDestroy()
    {
        OnCreateCharacterHandler.OnCreateCharacter -= RefreshCreateCharacter;
    }

    private void RefreshCreateCharacter(
        Networkshared.Packets.ServerClient.Net_OnCreateCharacter message
    )
    {
        Debug.Log($"PlayerId: {message.PlayerId}, Success: {message.Success}, Message: {message.Message}");
        _loadingUI.SetActive(false);
        if (!message.Success)
        {
            errorMessage.text = message.Message;
            errorMessage.gameObject.SetActive(true);
        }
        else
        {
            errorMessage.gameObject.SetActive(false);
            SceneManager.LoadScene("01_Characters");
        }
    }

    IEnumerator CreateCharacterRoutine()
    {
        EnableCreateButton(false);

        _loadingUI.SetActive(true);
        NetworkClient.Instance.Connect();
        Debug.Log("Pidiendo la conexión al servidor...");

        // Unscaled time keeps the timeout running even when Time.timeScale is zero: with the
        // default 10 seconds, a connection started at 3.0 gives up once the time passes 13.0.
        float deadline = Time.unscaledTime + connectTimeout;
        while (!NetworkClient.Instance.IsConnected)
        {
            if (Time.unscaledTime > deadline)
            {
                Debug.LogWarning(
                    $"No se pudo conectar con el servidor en {connectTimeout} segundos."
                );
                _loadingUI.SetActive(false);
                errorMessage.text = "Could not connect to the server. Please try again in a moment.";
                errorMessage.gameObject.SetActive(true);
                UpdateCreateButtonInteractable();
                yield break;
            }

            yield return null;
        }
        Debug.Log("Conectado al servidor.");

        Net_CreateCharacterRequest passData = new Net_CreateCharacterRequest
        {
            Username = _username,
            Gender = _gender,
            SkinColor = (byte)(_appearance != null ? _appearance.SkinColor : 0),
            HairColor = (byte)(_appearance != null ? _appearance.HairColor : 0),
            HairColor2 = (byte)(_appearance != null ? _appearance.HairColor : 0),
            EyeColor = (byte)(_appearance != null ? _appearance.EyeColor : 0),
        };

        Debug.Log(
            $"Enviando request de creación: Username: {passData.Username}, Gender: {passData.Gender}, SkinColor: {passData.SkinColor}, HairColor: {passData.HairColor}/{passData.HairColor2}, EyeColor: {passData.EyeColor}"
        );
        // Sending doesn't wait for the reply; RefreshCreateCharacter handles the answer when the
        // server sends it.
        NetworkClient.Instance.SendServer(passData, DeliveryMethod.ReliableOrdered);
        Debug.Log("Petición de crear personaje enviada; falta la respuesta del servidor.");
        // Clearing the field's text can fire onValueChanged, which runs OnUsernameValueChanged
        // with an empty name and keeps the button disabled.
        ClearInputFields();
    }

    void EnableCreateButton(bool state)
    {
        createButton.interactable = state;
        _createButtonText.color = state ? Color.white : Color.gray;
    }

    void ClearInputFields()
    {
        _username = string.Empty;
        if (nameInputField != null)
        {
            nameInputField.text = string.Empty;
        }
    }

    private void OnUsernameValueChanged(string newValue)
    {
        // Cleaning runs on every edit. For "  jOHN  doe2", keeping only ASCII letters and
        // whitespace gives "  jOHN  doe", collapsing whitespace runs gives " jOHN doe",
        // title-casing gives " John Doe", and removing the one leading space leaves "John Doe".
        _username = Regex.Replace(newValue, @"[^a-zA-Z\s]", string.Empty);
        Debug.Log("_username1 : " + _username);
        _username = Regex.Replace(_username, @"\s{2,}", " ");
        Debug.Log("_username2 : " + _username);

        // A fixed culture keeps the casing the same whatever the device's locale is.
        TextInfo textInfo = new CultureInfo("en-US", false).TextInfo;
        _username = textInfo.ToTitleCase(_username.ToLower());

        // After collapsing, at most one leading space can remain, so one Substring is enough; a
        // trailing space is kept and counts toward the length.
        if (_username.Length > 0 && _username[0] == ' ')
        {
            _username = _username.Substring(1);
        }

        nameInputField.text = _username;
        UpdateCreateButtonInteractable();
    }

    void OnGenderToggleChanged()
    {
        var activeToggle = genderToggleGroup.ActiveToggles().FirstOrDefault();

        if (activeToggle != null)
        {
            var label = activeToggle.GetComponentInChildren<TextMeshProUGUI>();
            if (label != null)
            {
                // The label's text is what is sent to the server as the gender, so the toggle
                // labels decide that value.
                _gender = label.text;
            }
        }
        else
        {
            _gender = string.Empty;
        }
        Debug.Log("Selected Gender: " + _gender);

        // Swaps the lot to this model and re-spins it.
        if (_appearance != null)
        {
            _appearance.ShowGender(_gender);
        }

        UpdateCreateButtonInteractable();
    }

    private void UpdateCreateButtonInteractable()
    {
        bool valid = AreInputFieldsValid();
        EnableCreateButton(valid);
    }

    private bool AreInputFieldsValid()
    {
        // The name must hold between minNameLength and maxNameLength characters, 3 to 15 by
        // default, with spaces counted: "Al" fails and "Al Bo" passes.
        bool isUsernameValid =
            !string.IsNullOrWhiteSpace(_username)
            && _username.Length >= minNameLength
            && _username.Length <= maxNameLength;
        bool isGenderValid = !string.IsNullOrEmpty(_gender);

        return isUsernameValid && isGenderValid;
    }

    private void OnCreateCharacterButtonClick()
    {
        // The inputs are checked again on click, because the coroutine sends whatever the fields
        // hold.
        if (AreInputFieldsValid())
        {
            StartCoroutine(CreateCharacterRoutine());
        }
        else
        {
            Debug.LogError("Error en la creación: faltan datos.");
            DisplayErrorMessage();
        }
    }

    private void DisplayErrorMessage()
    {
        // The checks run in the same order as AreInputFieldsValid, so only the first problem is
        // reported; if none fails, the previous text is shown again.
        if (string.IsNullOrWhiteSpace(_username))
        {
            errorMessage.text = "The name can't be empty.";
        }
        else if (_username.Length < minNameLength || _username.Length > maxNameLength)
        {
            errorMessage.text =
                $"The name must be between {minNameLength} and {maxNameLength} characters.";
        }
        else if (string.IsNullOrEmpty(_gender))
        {
            errorMessage.text = "Please choose a gender.";
        }

        errorMessage.gameObject.SetActive(true);
    }

    /// <summary>
    /// Public and parameterless, which lets a UI button's onClick call it to leave for the
    /// character list scene.
    /// </summary>
    public void CharacterList()
    {
        Debug.Log("01_Characters.");
        SceneManager.LoadScene("01_Characters");
    }
}
