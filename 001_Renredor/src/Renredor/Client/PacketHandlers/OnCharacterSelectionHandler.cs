/*
 * Reacts to the server's answer to a character choice: a rejection is logged and sent only to
 * OnCharacterSelectionRejected, while an acceptance starts loading the main scene if needed and
 * then raises OnCharacterSelection.
 */
using System;
using LiteNetLib.Utils;
using NetworkShared.Attributes;
using Networkshared.Packets.ServerClient;
using NetworkShared;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Renredor.Client.PacketHandlers
{
    /// <summary>
    /// Gestiona la seleccion de personaje que el servidor acaba de confirmar o rechazar.
    /// </summary>
    [HandlerRegister(PacketType.CharacterSelectionResponse)]
    public class OnCharacterSelectionHandler : IPacketHandler
    {
        /// <summary>
        /// Static, so every handler instance sees a load that is already in progress.
        /// </summary>
        private static AsyncOperation _mainSceneLoad;

        public static event Action<Net_OnCharacterSelection> OnCharacterSelection;
        public static event Action<Net_OnCharacterSelection> OnCharacterSelectionRejected;

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            Net_OnCharacterSelection response = (Net_OnCharacterSelection)iNetPacket;
            if (!response.Success)
            {
                Debug.LogWarning("El servidor no deja entrar con el personaje " + response.CharacterId + ": " + response.Message);
                OnCharacterSelectionRejected?.Invoke(response);
                return;
            }

            // Skip when a load is still running or the main scene is already active; subscribers
            // are invoked before the async load completes.
            if ((_mainSceneLoad == null || _mainSceneLoad.isDone) &&
                SceneManager.GetActiveScene().name != "01_Main")
            {
                _mainSceneLoad = SceneManager.LoadSceneAsync("01_Main");
            }

            OnCharacterSelection?.Invoke(response);
        }
    }
}
