/*
 * Drives the character list and creation screens end to end through a Play session. Each test
 * clicks and types by the names of on-screen objects, then checks the text dump from play.Show,
 * the server's character records or the preview models. AtTheList and AtCreation give the shared
 * starting points, and every test disposes its Play through using. PaletteSkin reads the skin
 * colour back from the palette texture that a preview model's skinned renderer carries in its
 * property block.
 */
using System.Linq;
using Renredor.Servidor;
using UnityEngine;
using Xunit;

public class CharacterTests
{
    /// <summary>Logs in as ana (Aldara and Bram) and waits for the list's cards.</summary>
    private static Play AtTheList(System.Action<Settings> adjust = null)
    {
        var play = new Play(adjust: adjust);
        play.Login();
        // The assertion waits on a card's label rather than just the screen, so setup fails here
        // if the cards never arrive.
        Assert.True(play.Shows("Bram/Level - TMP"));
        return play;
    }

    private static Play AtCreation()
    {
        Play play = AtTheList();
        play.Do("click New Character - Button");
        // The hint marks the creation screen as open, and it disappears once a gender is picked.
        Assert.True(play.Shows("Hint - TMP"));
        return play;
    }

    private static Color32 PaletteSkin(GameObject model)
    {
        var block = new MaterialPropertyBlock();
        model.GetComponentInChildren<SkinnedMeshRenderer>().GetPropertyBlock(block);
        // One pixel of the palette texture, at SkinPaletteIndex, holds the skin colour, so a
        // swatch pick can be checked by comparing that one pixel.
        return ((Texture2D)block.GetTexture("_MainTex")).GetPixels32()[CharacterSkin.SkinPaletteIndex];
    }

    [Fact]
    public void After_login_the_list_shows_a_card_per_character_and_the_create_card()
    {
        using Play play = AtTheList();
        string screen = play.Show();
        // A card is a toggle named after the character, followed directly by its gender and level
        // labels.
        Assert.Contains("\nAldara [toggle off \"Aldara\"]\nAldara/Gender - TMP \"Female\"\nAldara/Level - TMP \"99\"", screen);
        Assert.Contains("\nBram [toggle off \"Bram\"]\nBram/Gender - TMP \"Male\"\nBram/Level - TMP \"99\"", screen);
        Assert.Contains("\nNew Character - Button [button \"New character\"]", screen);
    }

    [Fact]
    public void At_five_characters_the_create_card_is_locked()
    {
        using Play play = AtTheList(s => s.Accounts[0].Characters.AddRange(new[] { "Cira", "Dion", "Edda" }
            .Select(n => new CharacterSettings { Name = n, Gender = "Female" })));
        Assert.True(play.Shows("\nNew Character - Button [button \"Max. 5 characters\" (off)]"));
        Assert.Contains("\nEdda [toggle off \"Edda\"]", play.Show());
    }

    [Fact]
    public void A_picked_card_enters_the_world_through_the_loading_panel()
    {
        using Play play = AtTheList();
        play.Do("click Enter - Button");
        Assert.DoesNotContain("Entering the world...", play.Show());
        play.Do("click Aldara");
        play.Do("click Bram");
        // Picking Bram after Aldara turns Aldara off, so only one card is picked at a time.
        Assert.Contains("Aldara [toggle off", play.Show());
        play.Do("click Enter - Button");
        string screen = play.Show();
        Assert.Contains("Loading - TMP \"Entering the world...\"", screen);
        // Once entering, the list's cards are gone from the screen.
        Assert.DoesNotContain("Bram", screen);
        Assert.True(play.Until(() => play.Scene == "01_Main"));
        // Entering with Bram picked sets the client's local player id to C2.
        Assert.Equal("C2", NetworkClient.Instance.LocalPlayerId);
    }

    [Fact]
    public void The_create_card_and_button_open_the_creation_screen_and_back_returns_to_the_list()
    {
        using Play play = AtCreation();
        play.Do("click Back - Button");
        Assert.True(play.Shows("Bram [toggle off"));
        play.Do("click Create - Button");
        Assert.True(play.Until(() => play.Scene == "01_CreateCharacter"));
    }

    [Fact]
    public void The_name_keeps_only_letters_and_single_spaces_title_cased()
    {
        using Play play = AtCreation();
        // Digits go, leading spaces go and runs of spaces collapse, and each word gets a capital
        // followed by lower case, so "  jOHN   doe3" becomes "John Doe".
        play.Do("type Name \"  jOHN   doe3\"");
        Assert.Contains("Name [input \"John Doe\"]", play.Show());
        play.Do("type Name \" éLODIE d'ARC\"");
        // The é and the apostrophe are dropped, leaving "LODIE dARC", which becomes "Lodie Darc".
        Assert.Contains("Name [input \"Lodie Darc\"]", play.Show());
    }

    [Fact]
    public void Create_wakes_only_for_3_to_15_letters_and_a_gender_so_the_name_messages_never_show()
    {
        using Play play = AtCreation();
        Assert.Equal("Create - Button is off", play.Do("click Create - Button"));
        play.Do("type Name Jo");
        play.Do("click Male");
        Assert.Contains("Create - Button [button \"Create\" (off)]", play.Show());
        play.Do("type Name Joe");
        Assert.Contains("Create - Button [button \"Create\"]", play.Show());
        // "Johnathan Smith" is 15 characters counting the space, so it is allowed. Adding an e
        // makes 16, which turns Create off.
        play.Do("type Name Johnathan Smith");
        Assert.Contains("Create - Button [button \"Create\"]", play.Show());
        play.Do("type Name Johnathan Smithe");
        Assert.Equal("Create - Button is off", play.Do("click Create - Button"));
        play.Do("type Name Joe");
        // A second click on Male leaves no gender chosen, so a valid name alone does not wake
        // Create.
        play.Do("click Male");
        Assert.Equal("Create - Button is off", play.Do("click Create - Button"));
        Assert.DoesNotContain("Error - TMP", play.Show());
    }

    [Fact]
    public void A_chosen_gender_shows_its_model_turning_and_colour_picks_recolour_it()
    {
        using Play play = AtCreation();
        Assert.Contains("Hint - TMP \"Choose a gender to see your character.\"", play.Show());
        play.Do("click Male");
        Assert.DoesNotContain("Hint - TMP", play.Show());
        GameObject male = GameObject.Find("Male Model - Preview");
        float facing = male.transform.eulerAngles.y;
        Host.Wait(0.3f);
        // After 0.3 s the preview's yaw has changed without any input, which shows it turns on its
        // own.
        Assert.NotEqual(facing, male.transform.eulerAngles.y);
        play.Do("click Skin/Color 2/Swatch");
        Assert.Equal(CharacterSkin.SkinSwatchColors()[2], PaletteSkin(male));
        play.Do("click Female");
        Assert.False(male.activeSelf);
        // Switching gender hides the male model, and the skin pick carries over to the female one.
        Assert.Equal(CharacterSkin.SkinSwatchColors()[2], PaletteSkin(GameObject.Find("Female Model - Preview")));
    }

    [Fact]
    public void A_created_character_stands_in_the_list_with_the_chosen_look()
    {
        using Play play = AtCreation();
        play.Do("click Female");
        play.Do("click Hair/Color 3/Swatch");
        play.Do("click Eyes/Color 4/Swatch");
        play.Do("type Name Edda");
        play.Do("click Create - Button");
        Assert.Contains("Loading - TMP \"Creating your character...\"", play.Show());
        Assert.True(play.Shows("\nEdda [toggle off \"Edda\"]\nEdda/Gender - TMP \"Female\""));
        CharacterRecord edda = play.Server.Characters.Single(c => c.Name == "Edda");
        // Skin was never picked, so it stays 0. Hair Color 3 fills both hair fields with 3, and
        // Eyes Color 4 gives 4.
        Assert.Equal(new byte[] { 0, 3, 3, 4 }, new[] { edda.SkinColor, edda.HairColor, edda.HairColor2, edda.EyeColor });
    }

    [Fact]
    public void A_taken_name_shows_the_servers_message()
    {
        using Play play = AtCreation();
        play.Do("click Female");
        play.Do("type Name aldara");
        play.Do("click Create - Button");
        // "aldara" is title-cased to Aldara, which already exists, so the server's message shows
        // and the scene stays on creation.
        Assert.True(play.Shows("Error - TMP \"The name Aldara is already taken.\""));
        Assert.Equal("01_CreateCharacter", play.Scene);
    }
}
