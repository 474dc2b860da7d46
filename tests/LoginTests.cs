/*
 * Drives the login scene through the Play harness to check several behaviours: when the login
 * button is enabled, password masking and its counter, the version label and quit, the connection
 * timeout, packet delivery to handler events, and accepted and refused logins. Each test types
 * into fields, clicks buttons and reads the text dump from Show. Tests built with withServer:
 * false exercise only the client. The others start a server whose Sessions and Send let a test
 * push packets to a connected peer. Each Play is disposed by its using declaration when the test
 * ends.
 */
using System.Linq;
using Networkshared.Packets.ServerClient;
using NetworkShared.Packets.ServerClient;
using Renredor.Client.PacketHandlers;
using UnityEngine;
using Xunit;

public class LoginTests
{
    [Fact]
    public void The_login_button_wakes_only_for_an_email_and_a_long_enough_password()
    {
        using var play = new Play(withServer: false);
        Assert.Contains("Login - Button [button \"Login\" (off)]", play.Show());
        // A long enough password is not sufficient on its own: with a username that is not an
        // e-mail, the button stays off.
        play.Do("type Username not-an-email");
        play.Do("type Password long-enough");
        Assert.Contains("(off)", play.Show());
        // Now the e-mail is valid but the password is too short, so the button is still off; only
        // both conditions together turn it on below.
        play.Do("type Username ana@renredor.test");
        play.Do("type Password short");
        Assert.Contains("(off)", play.Show());
        play.Do("type Password long-enough");
        Assert.Contains("Login - Button [button \"Login\"]", play.Show());
    }

    [Fact]
    public void The_password_can_be_shown_and_hidden_and_the_counter_says_what_is_missing()
    {
        using var play = new Play(withServer: false);
        // Three characters show as three asterisks, and the counter asks for five more, so the
        // minimum length is 3 + 5 = 8; the eight-character password below clears the counter.
        play.Do("type Password abc");
        Assert.Contains("Password [input \"***\"]", play.Show());
        Assert.Contains("\"5 more characters needed\"", play.Show());
        // Each click flips between plain and masked text, so two clicks return to the masked form.
        play.Do("click Show Password - Button");
        Assert.Contains("Password [input \"abc\"]", play.Show());
        play.Do("click Show Password - Button");
        Assert.Contains("Password [input \"***\"]", play.Show());
        play.Do("type Password abcdefgh");
        Assert.DoesNotContain("characters needed", play.Show());
    }

    [Fact]
    public void The_version_label_shows_the_player_version_and_quit_ends_the_game()
    {
        using var play = new Play(withServer: false);
        // The expected label is built from Application.version, the same source as the label,
        // rather than a fixed string.
        Assert.Contains("Author - TMP \"Renredor team - Version " + Application.version + "\"", play.Show());
        play.Do("click Quit - Button");
        // Quitting is observed through the Host.QuitRequested flag.
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void Without_a_server_the_login_times_out_with_the_button_back()
    {
        using var play = new Play(withServer: false);
        play.Login();
        Assert.Contains("Loading - TMP \"Connecting...\"", play.Show());
        // Once the timeout message appears, the connecting label must be gone and the button
        // enabled again.
        Assert.True(play.Shows("Could not connect to the server. Please try again in a moment.", 13f));
        string screen = play.Show();
        Assert.DoesNotContain("Connecting...", screen);
        Assert.Contains("Login - Button [button \"Login\"]", screen);
    }

    [Fact]
    public void A_packet_reaches_its_handlers_event_with_the_same_values()
    {
        // The handler event is static, so the subscription is removed in finally; otherwise Hear
        // would stay attached for later tests.
        Net_OnAuthFail heard = default;
        void Hear(Net_OnAuthFail m) => heard = m;
        OnAuthFailHandler.OnAuthFail += Hear;
        try
        {
            using var play = new Play();
            play.Login();
            // Waiting for a session with an AccountId makes sure the login was accepted before the
            // packet is sent; Keys.First() is then the target peer.
            Assert.True(play.Until(() => play.Server.Sessions.Values.Any(s => s.AccountId != null)));
            int peer = play.Server.Sessions.Keys.First();
            play.Server.Send(peer, new Net_OnAuthFail { Success = false, Message = "Nope" });
            // Both fields must arrive unchanged after the trip through the network: the text and
            // the false Success flag.
            Assert.True(play.Until(() => heard.Message == "Nope"));
            Assert.False(heard.Success);
        }
        finally { OnAuthFailHandler.OnAuthFail -= Hear; }
    }

    [Fact]
    public void An_account_from_the_settings_logs_in_to_the_character_list()
    {
        using var play = new Play();
        play.Login();
        Assert.Contains("Connecting...", play.Show());
        // Editing while it connects wakes the button again; a second click logs in once.
        play.Do("type Password ana-1234");
        play.Do("type Password ana-12345");
        play.Do("click Login - Button");
        // Reaching the character scene signals success, and the player id comes from the account
        // the settings define; the connect message must appear exactly once in the host log.
        Assert.True(play.Until(() => play.Scene == "01_Characters"));
        Assert.Equal("A1", NetworkClient.Instance.LocalPlayerId);
        Assert.Single(Host.Log.ToList(), l => l.Contains("Connected to the server!"));
    }

    [Fact]
    public void A_refused_login_shows_the_servers_reason_or_the_scenes_own_text()
    {
        using var play = new Play();
        // A wrong password shows the server's reason in the error label, clears the connecting
        // text and leaves the button off.
        play.Login(password: "wrong-password");
        Assert.True(play.Shows("Error - TMP \"The password is not right for that account.\""));
        Assert.DoesNotContain("Connecting...", play.Show());
        Assert.Contains("(off)", play.Show());
        play.Login(email: "nobody@renredor.test");
        Assert.True(play.Shows("No account has that e-mail address."));

        // An empty Message from the server falls back to the scene's own generic text.
        play.Server.Send(play.Server.Sessions.Keys.First(), new Net_OnAuthFail { Success = false, Message = "" });
        Assert.True(play.Shows("Error - TMP \"The e-mail or the password is not right.\""));
    }
}
