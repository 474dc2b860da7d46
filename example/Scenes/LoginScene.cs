// Scene 00_Login as the editor holds it (Unity can't be had here): the login screen and the
// object that carries the network client, kept across scene loads.
using Renredor.Client.Login;
using UnityEngine;

namespace Renredor.Example
{
    public static class LoginScene
    {
        /// <summary>
        /// Build makes the login canvas first and the network client after it. Each private field
        /// of LoginUI and NetworkClient is filled by its name through Ui.Set, so a field name here
        /// must match the component's field exactly.
        /// </summary>
        public static void Build()
        {
            Canvas canvas = Ui.Canvas();
            GameObject screen = Ui.Object("LoginUI", canvas.transform);
            var login = screen.AddComponent<LoginUI>();
            Transform t = screen.transform;
            Ui.Text(t, "Title - TMP", "Renredor");
            Ui.Text(t, "Author - TMP", "Renredor team - Version 0.0.1");
            Ui.Set(login, "_usernameText", Ui.Text(t, "Username - TMP", "E-mail"));
            Ui.Set(login, "usernameInputField", Ui.Input(t, "Username", "you@example.com"));
            Ui.Set(login, "_passwordText", Ui.Text(t, "Password - TMP", "Password"));
            Ui.Set(login, "passwordInputField", Ui.Input(t, "Password", "8 characters or more"));
            var loginButton = Ui.Button(t, "Login - Button", "Login");
            Ui.Set(login, "_loginButton", loginButton);
            Ui.Set(login, "_loginText", loginButton.GetComponentInChildren<TMPro.TextMeshProUGUI>());
            // The loading panel is created hidden (the last argument is false) and handed to
            // LoginUI as _loadingUI.
            GameObject loading = Ui.Panel(t, "Loading", false);
            Ui.Text(loading.transform, "Loading - TMP", "Connecting...");
            Ui.Set(login, "_loadingUI", loading);
            // The error text is also created hidden, with its message already written in.
            Ui.Set(login, "_loginErrorText", Ui.Text(t, "Error - TMP", "The e-mail or the password is not right.", false));
            // Quit is wired to LoginUI.ExitGameButton by method name; nameof makes a rename of
            // that method fail to compile here instead of silently unwiring the button.
            Ui.Button(t, "Quit - Button", "Quit", login, nameof(LoginUI.ExitGameButton));
            Ui.EventSystem();

            // The client gets its own root object, outside the canvas, and its address, port and
            // key come from Game.Settings.
            var client = new GameObject("NetworkClient").AddComponent<NetworkClient>();
            Ui.Set(client, "serverAddress", Game.Settings.ServerAddress);
            Ui.Set(client, "serverPort", Game.Settings.ServerPort);
            Ui.Set(client, "connectionKey", Game.Settings.ConnectionKey);
        }
    }
}
