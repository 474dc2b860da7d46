/*
 * Drives the character selection screen. On start it asks the server for the account's characters
 * and appends each one from the reply to charactersToSelect, and Update rebuilds the card panel
 * whenever that list's count changes. Cards report toggles back through OnCharacterCardSelected,
 * which keeps one card as the selection, and LogInCharacter then sends that card's character id to
 * the server. A create-character card follows the cards and greys out once the list holds
 * maxCharacters entries.
 */
using System.Collections.Generic;
using Renredor.Client.PacketHandlers;
using LiteNetLib;
using Networkshared.Packets.ClientServer;
using Networkshared.Packets.ServerClient;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[System.Serializable]
public class CharacterSelect
{
    public string id;
    public string name;
    public int level;
    public string gender;

}

/*
*   The CharacterSelectManager class is used to manage the character selection process in the game.
*   It allows the user to browse and select their previously created characters.
*   It includes methods for logging in a character and for creating a new one.
*/
public class CharacterSelectManager : Singleton<CharacterSelectManager>
{
    #region Object References 
    [Header("Configuración")]
    [SerializeField] private CharacterCard characterCardPrefab;
    [SerializeField] private Transform panelContainer;
    [SerializeField] private CreateCharacterCard createCharacterCardPrefab;


    [Header("Characters")]
    [SerializeField] private List<CharacterSelect> charactersToSelect;
    
    #endregion
    #region Configuration
    /// <summary>
    /// Last count seen by Update. It starts at 0, so a list that already holds entries from the
    /// inspector is drawn on the first frame.
    /// </summary>
    private int previousCharactersCount;
    private int maxCharacters = 5;
    private CharacterCard selectedCharacterCard;  // Guarda la tarjeta seleccionada
    #endregion
    #region Unity Methods

    private void Start()
    {
        RequestCharactersFromAccount();
        OnCharacterListHandler.OnCharacterList += HandleCharacterListHandler;
    }
    private void OnDestroy()
    {
        // Unsubscribing keeps the static event from calling a destroyed manager.
        OnCharacterListHandler.OnCharacterList -= HandleCharacterListHandler;
    }
    #endregion

    #region Handle Methods
    private void HandleCharacterListHandler(Net_OnCharacterList message)
    {
        Debug.Log("Length: " + message.CharacterList.Length);
        foreach (var character in message.CharacterList)
        {
            // Level is 99 for every entry; only Id, Name and Gender come from the message.
            CharacterSelect characterToSelect = new CharacterSelect
            {
                id = character.Id,
                name = character.Name,
                level = 99,
                gender = character.Gender
            };

            Debug.Log($"player: {character.Id}, name: {character.Name}, IsOnline: {character.IsOnline}, Gender: {character.Gender}");
            charactersToSelect.Add(characterToSelect);
        }
        // The create card is added here because Update only redraws when the count changes. With
        // an empty reply the count stays 0 and this is the only card shown; with 3 characters the
        // next Update destroys it and draws 3 cards plus a new create card.
        InstantiateCreateCharacterCard();
    }
    
    private void Update()
    {

        if (charactersToSelect.Count != previousCharactersCount)
        {
            previousCharactersCount = charactersToSelect.Count;
            LoadCharactersToSelect();
        }
    }
    #endregion


    #region Character Instantiate Methods
    
    private void RequestCharactersFromAccount()
    {
        Debug.Log("AccountId: "+ NetworkClient.Instance.LocalPlayerId);

        // Now send ClientPlayerId action.
        Net_CharacterListRequest CharacterListRequest = new Net_CharacterListRequest()
        {
            AccountId = NetworkClient.Instance.LocalPlayerId
        };

        Debug.Log("Request AccountId: " + CharacterListRequest.AccountId);

        NetworkClient.Instance.SendServer(CharacterListRequest, DeliveryMethod.ReliableOrdered);
        
    }

    private void LoadCharactersToSelect()
    {
        // Clears every child, the old create card included, before the cards are drawn again in
        // list order.
        foreach (Transform child in panelContainer)
        {
            Destroy(child.gameObject);
        }

        for (int i = 0; i < charactersToSelect.Count; i++)
        {
            CharacterCard newButton = Instantiate<CharacterCard>(characterCardPrefab, panelContainer);
            newButton.ConfigureCharacterSelect(charactersToSelect[i]);
        }

        InstantiateCreateCharacterCard();
    }    
    private void InstantiateCreateCharacterCard()
    {
        CreateCharacterCard characterSelect = Instantiate<CreateCharacterCard>(createCharacterCardPrefab, panelContainer);
        // With maxCharacters 5, a list of 5 or more disables the card, while 4 keeps it active.
        characterSelect.SetLimitReached(charactersToSelect.Count >= maxCharacters, maxCharacters);

    }
    #endregion
    #region Login Logout Methods
    /// <summary>
    /// Nothing happens without a selected card. Otherwise the loading screen found under the
    /// panel's root is opened before the selection request is sent.
    /// </summary>
    public void LogInCharacter()
    {
        if (selectedCharacterCard == null)
        {
            Debug.Log("selectedCharacterCard  es null.");
            return;
        }

        LoadingScreen loadingScreen = LoadingScreen.CloseCharacterPanel(panelContainer.root);

        if (loadingScreen != null)
        {
            loadingScreen.OpenLoadingPanel();
        }
        if (loadingScreen != null)
        {
            loadingScreen.ValidateLoadingFull();
        }

        Debug.Log("selectedCharacterCard.CharacterSelect: " + selectedCharacterCard.CharacterSelect.name);

        CharacterCard characterSelect = selectedCharacterCard;
        string playerId = characterSelect.CharacterSelect.id;
        Debug.Log("PlayerId: " + playerId);

        RequestSelectedPlayerData();
    }

    /// <summary>
    /// The null-conditional chain sends a null CharacterId rather than throwing when no card is
    /// selected.
    /// </summary>
    public void RequestSelectedPlayerData()
    {
        // Now send ClientPlayerId action.

        Net_CharacterSelectionRequest CharacterSelectionRequest = new Net_CharacterSelectionRequest()
        {
            CharacterId = selectedCharacterCard?.CharacterSelect?.id
        };


        NetworkClient.Instance.SendServer(CharacterSelectionRequest, DeliveryMethod.ReliableOrdered);
    }
    #endregion

    #region Toggle Manage
    // En la clase que gestiona el grupo de toggles o las tarjetas
    public void OnCharacterCardSelected(CharacterCard characterCard)
    {
        if (selectedCharacterCard != null && selectedCharacterCard != characterCard)
        {
            selectedCharacterCard.CharacterToggle.isOn = false;  // Desactiva el toggle de la tarjeta anterior
        }

        selectedCharacterCard = characterCard;  // Guarda la tarjeta seleccionada
    }
    #endregion

    #region Create Character Card Methods
    /// <summary>
    /// Loads the create-character scene by name, the same one the create card's button opens.
    /// </summary>
    public void CreateCharacterCard()
    {
        Debug.Log("CreateCharacterCard.");

        SceneManager.LoadScene("01_CreateCharacter");
    }

    #endregion
}
