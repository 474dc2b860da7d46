/*
 * Drives the login screen. It mirrors the username and password fields into private strings, and
 * enables the login button only while the username parses as an email address and the password
 * reaches the minimum length. On click it runs a coroutine that connects to the server, waits with
 * a timeout, then sends the credentials as an authentication request. Failed authentication
 * arrives through a static event from the packet handler and is shown in the error label. It also
 * rewrites the version number in a child label.
 */
using System;
using System.Text.RegularExpressions;
using System.Net.Mail;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Renredor.Mundo;
using Networkshared.Packets.ClientServer;
using Renredor.Client.PacketHandlers;
using NetworkShared.Packets.ServerClient;

namespace Renredor.Client.Login
{
    public class LoginUI : MonoBehaviour
    {
        [SerializeField] TMP_InputField usernameInputField;
        [SerializeField] TMP_InputField passwordInputField;
        [SerializeField] TextMeshProUGUI _usernameText;
        [SerializeField] TextMeshProUGUI _passwordText;
        [SerializeField] Button _loginButton;
        [SerializeField] TextMeshProUGUI _loginText;
        [SerializeField] GameObject _loadingUI;
        [SerializeField] TextMeshProUGUI _loginErrorText;

        string _username = string.Empty;
        string _password = string.Empty;
        string _loginErrorDefaultText = string.Empty;
        /// <summary>
        /// Seconds that LoginRoutine waits for a connection, measured in unscaled time.
        /// </summary>
        float connectTimeout = 10f;
        /// <summary>
        /// Used both by validation and by the length counter added to the password field, so the
        /// two agree on the threshold.
        /// </summary>
        int minPasswordLength = 8;
        /// <summary>The login routine running, so a second click stops it before starting again.</summary>
        Coroutine _loginRoutine;
        private void Start()
        {
            // Agregar listeners a los eventos
            if (_loginButton != null)
            {
                _loginButton.onClick.AddListener(OnLoginButtonClick);
            }
            else
            {
                Debug.LogError("Login button is not assigned!");
            }
            if (usernameInputField != null)
            {
                usernameInputField.onValueChanged.AddListener(OnUsernameValueChanged);
            }
            else
            {
                Debug.LogError("Username input field is not assigned!");
            }
            if (passwordInputField != null)
            {
                passwordInputField.onValueChanged.AddListener(OnPasswordValueChanged);
            }
            else
            {
                Debug.LogError("Password input field is not assigned!");
            }
            // Toggle visibilidad de password + indicador de longitud restante
            if (passwordInputField != null)
            {
                PasswordVisibilityToggle.AddTo(passwordInputField);
                PasswordLengthCounter.AddTo(passwordInputField, minPasswordLength);
            }
            // Versión del cliente en el label "Author"
            ShowClientVersion();
            // Suscribirse al evento de fallo de autenticación
            OnAuthFailHandler.OnAuthFail += ShowLoginError;
            if (_loginErrorText != null)
            {
                // Captured before any error overwrites the label, so ShowLoginError can fall back
                // to the scene's text when the server sends no message.
                _loginErrorDefaultText = _loginErrorText.text;
            }
            // Both fields are empty at start, so validation fails and the button starts disabled
            // and grey.
            UpdateLoginButtonInteractable();
        }
        private void OnDestroy()
        {
            // The event is static, so without unsubscribing it would keep calling into this
            // component after it is destroyed.
            OnAuthFailHandler.OnAuthFail -= ShowLoginError;
        }
        const string VersionLabelPath = "Author - TMP";
        private void ShowClientVersion()
        {
            // Looks up a direct child by that exact name; if it is missing, the label keeps its
            // scene text.
            Transform authorLabel = transform.Find(VersionLabelPath);
            TextMeshProUGUI versionText = authorLabel != null ? authorLabel.GetComponent<TextMeshProUGUI>() : null;
            if (versionText == null)
            {
                Debug.LogWarning("No se encontró el texto de la versión '" + VersionLabelPath + "' dentro de " + name + ": se queda como esté en la escena.");
                return;
            }
            versionText.text = VersionLabel(versionText.text, Application.version);
        }
        static string VersionLabel(string text, string version)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // Replaces only the first match, keeping group 1 (the word and its spacing) and
            // swapping the dotted number. For example, "Version 0.3.1" with version 1.2 becomes
            // "Version 1.2". Text with no match comes back unchanged.
            return new Regex(@"(Version\s+)\d+(\.\d+)*").Replace(text, (Match match) => match.Groups[1].Value + version, 1);
        }
        public void ExitGameButton()
        {
            // Salir del juego
            Application.Quit();
        }
        private void OnUsernameValueChanged(string newValue)
        {
            _username = newValue;
            UpdateLoginButtonInteractable();
        }
        private void OnPasswordValueChanged(string newValue)
        {
            _password = newValue;
            UpdateLoginButtonInteractable();
        }
        private void OnLoginButtonClick()
        {
            if (AreInputFieldsValid())
            {
                // AttemptLogin only logs; LoginRoutine sends the actual request once connected.
                AttemptLogin(_username, _password);
                if (_loginRoutine != null) StopCoroutine(_loginRoutine);
                _loginRoutine = StartCoroutine(LoginRoutine());
            }
        }
        private IEnumerator LoginRoutine()
        {
            // The button stays disabled for the whole attempt and comes back only through
            // UpdateLoginButtonInteractable, on timeout or on the next field edit.
            EnableLoginButton(false);
            _loadingUI.SetActive(true);
            NetworkClient.Instance.Connect();
            // Unscaled time keeps the timeout running even when Time.timeScale is zero.
            float deadline = Time.unscaledTime + connectTimeout;
            while (!NetworkClient.Instance.IsConnected)
            {
                if (Time.unscaledTime > deadline)
                {
                    Debug.LogWarning($"Could not connect to the server in {connectTimeout} seconds.");
                    _loadingUI.SetActive(false);
                    _loginErrorText.text = "Could not connect to the server. Please try again in a moment.";
                    _loginErrorText.gameObject.SetActive(true);
                    // The fields are still filled here, so recomputing from validation normally
                    // turns the button back on for a retry.
                    UpdateLoginButtonInteractable();
                    yield break;
                }
                Debug.Log("Waiting!");
                // Yielding null polls IsConnected once per frame.
                yield return null;
            }
            Debug.Log("Connected to the server!");
            Net_AuthRequest authMsg = new Net_AuthRequest
            {
                Username = _username,
                Password = _password
            };
            // ReliableOrdered makes LiteNetLib resend the request until it is acknowledged and
            // deliver it in order.
            NetworkClient.Instance.SendServer(authMsg, LiteNetLib.DeliveryMethod.ReliableOrdered);
            // Credentials are cleared only after sending; a timeout leaves them in place.
            ClearInputFields();
        }
        private bool AreInputFieldsValid()
        {
            if (string.IsNullOrWhiteSpace(_username))
            {
                return false;
            }
            // A null password, or one shorter than minPasswordLength, fails. With 8, "abcdefg" is
            // rejected and "abcdefgh" passes.
            if (string.IsNullOrEmpty(_password) || _password.Length < minPasswordLength)
            {
                return false;
            }

            // The username must also be an email address.
            if (!IsValidEmail(_username))
            {
                return false;
            }
            return true;
        }
        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                // MailAddress throws on malformed input, which is caught below. Comparing Address
                // with the input also rejects forms it accepts but normalises, such as an address
                // with a display name in angle brackets.
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }
        private void AttemptLogin(string username, string password)
        {
            Debug.Log("Attempting login with username: " + username);
        }
        private void ClearInputFields()
        {
            _username = "";
            _password = "";
            if (usernameInputField != null)
            {
                usernameInputField.text = "";
            }
            if (passwordInputField != null)
            {
                passwordInputField.text = "";
            }
        }
        void UpdateLoginButtonInteractable()
        {
            // Null-guarded and derived from the inputs, unlike EnableLoginButton, which forces a
            // state whatever the fields hold.
            bool isValid = AreInputFieldsValid();
            if (_loginButton != null)
            {
                _loginButton.interactable = isValid;
            }
            if (_loginText != null)
            {
                _loginText.color = isValid ? Color.white : Color.gray;
            }
        }
        void EnableLoginButton(bool state)
        {
            _loginButton.interactable = state;
            _loginText.color = state ? Color.white : Color.gray;
        }
        void ShowLoginError(Net_OnAuthFail message)
        {
            Debug.Log($"Authentication failed. Success: {message.Success}, Reason: {message.Message}");
            // The button stays disabled until the user edits a field.
            EnableLoginButton(false);
            _loadingUI.gameObject.SetActive(false);
            // An empty server message falls back to the label text captured in Start.
            _loginErrorText.text = string.IsNullOrEmpty(message.Message) ? _loginErrorDefaultText : message.Message;
            _loginErrorText.gameObject.SetActive(true);
        }
        void CreateAccount()
        {
            Debug.Log("01_CreateAccount.");
            // Loading by name needs the scene to be in the build's scene list.
            SceneManager.LoadScene("01_CreateAccount");
        }
    }
}
