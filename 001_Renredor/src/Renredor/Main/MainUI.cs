/*
 * Wires the main scene's buttons. Logout disconnects and returns to the login scene, and the
 * experience button sends an experience request; unassigned buttons are skipped.
 */
using System.Collections.Generic;
using LiteNetLib;
using Networkshared.Packets.ClientServer;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Renredor.Main
{
    public class MainUI : MonoBehaviour
    {
        [SerializeField]
        private GameObject _topPlayersContainer;

        [SerializeField]
        private Button _logoutButton;

        [SerializeField]
        private Button _ExperienceButton;

        private void Start()
        {
            if (_logoutButton != null)
                _logoutButton.onClick.AddListener(OnLogoutButtonClick);
            if (_ExperienceButton != null)
                _ExperienceButton.onClick.AddListener(OnWalkButtonClick);
        }

        private void OnLogoutButtonClick()
        {
            NetworkClient.Instance.Disconnect();
            SceneManager.LoadScene("00_Login");
        }

        /// <summary>
        /// Sends a Net_ExperienceRequest carrying an Experience with all four values at zero;
        /// despite its name, this method is bound to the experience button.
        /// </summary>
        private void OnWalkButtonClick()
        {
            Debug.Log("OnWalkButtonClick press");
            Networkshared.Packets.ClientServer.Net_ExperienceRequest _attributeRequest =
                new Net_ExperienceRequest
                {
                    Experience = new Renredor.Client.Data.Experience(0, 0, 0, 0)
                };
            // With ReliableOrdered, LiteNetLib resends the request until it is delivered and keeps
            // it in order with other reliable-ordered packets.
            NetworkClient.Instance.SendServer(_attributeRequest, DeliveryMethod.ReliableOrdered);
        }

        private Dictionary<string, PlayerRowUI> _playerInstances = new Dictionary<string, PlayerRowUI>();
    }
}
