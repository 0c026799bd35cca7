/*
 * Drives the main menu through Game.Start and text commands passed to Game.Run, then checks the
 * screen dump, UI texts, audio, the log, player prefs and engine state. Each test begins with its
 * own Game.Start, and the options test starts a second time with keepSettings: true so that this
 * start sees the values the first one stored. The tests cover toggling panels and closing them
 * with Escape, the minimum window size and quitting, how options are shown and kept, and the map
 * carousel along with password trimming.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void PanelsToggleAndCloseEachOtherAndEscapeClosesAll()
    {
        Game.Start();
        Assert.Equal("Version: " + Application.version, Game.Text("Version"));

        // Showing Options after CreateGame should leave only Options open, and showing it again
        // should close it, leaving an empty panels line.
        Game.Run("call MainMenu ShowCreateGame", "call MainMenu ShowOptions");
        // Removing \r lets the expected \n match the screen dump whatever line endings it uses.
        Assert.Contains("panels: Options\n", Game.Run("screen").Replace("\r", ""));
        Game.Run("call MainMenu ShowOptions");
        Assert.Contains("panels: \n", Game.Run("screen").Replace("\r", ""));

        Game.Run("call MainMenu ShowServerBrowser");
        // Opening the password prompt over the server browser means one Escape press has to close
        // both.
        Game.Find<LobbyManager>().AskPassword(new Steamworks.CSteamID(5), "pw");
        Game.Run("press Escape");
        Assert.Contains("panels: \n", Game.Run("screen").Replace("\r", ""));
        Assert.False(Game.Find<LobbyManager>().askPasswordRoot.activeSelf);

        Game.Run("call MainMenu PlayHoverSound");
        Assert.Equal("hover", Game.Find<MainMenu>().GetComponent<AudioSource>().lastPlayed.name);
        Game.Run("call MainMenu DiscordButton");
        Assert.Contains(Game.log, l => l.StartsWith("Open URL: https://"));
    }

    [Fact]
    public void MenuKeepsWindowAtLeast800x600AndQuitEnds()
    {
        // Starting from 640x480 checks that the menu raises the window to 800x600.
        Screen.SetResolution(640, 480, false);
        Game.Start();
        Assert.Equal((800, 600), (Screen.width, Screen.height));

        Game.Run("call MainMenu QuitGame");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void OptionsApplyShowOneDecimalAndANewStartSeesThem()
    {
        Game.Start();
        Game.Run("call MainMenu ShowOptions", "frames 1",
            "call OptionsMenu SetMasterVolume 0.44", "call OptionsMenu SetMusicVolume 0.26",
            "call OptionsMenu SetMouseSensitivity 3.5", "call OptionsMenu SetFullScreen false");
        Assert.Equal(0.44f, AudioListener.volume);
        // Labels show one decimal while the stored values stay exact: 0.44 shows as 0.4, and 0.26
        // rounds up to 0.3.
        Assert.Equal("0.4", Game.Text("MasterVolumeValue"));
        Assert.Equal("0.3", Game.Text("MusicVolumeValue"));
        Assert.Equal(0.26f, GameObject.Find("Music").GetComponent<AudioSource>().volume);
        Assert.False(Screen.fullScreen);

        // This restart keeps stored settings, so the music volume and the slider positions should
        // match what was set above.
        Game.Start(keepSettings: true);
        Assert.Equal(0.26f, GameObject.Find("Music").GetComponent<AudioSource>().volume);
        Game.Run("call MainMenu ShowOptions", "frames 1");
        string screen = Game.Run("screen");
        Assert.Contains("MasterVolumeSlider: 0.44", screen);
        Assert.Contains("MouseSensitivitySlider: 3.5", screen);
        Assert.Contains("FullscreenToggle: off", screen);

        // Defaults turn fullscreen back on and set sensitivity to 2, shown as 2.0, and both are
        // written to PlayerPrefs.
        Game.Run("call OptionsMenu DefaultSettings");
        Assert.True(Screen.fullScreen);
        Assert.Equal("2.0", Game.Text("MouseSensitivityValue"));
        Assert.Equal(2f, PlayerPrefs.GetFloat("mousesensitivity"));
        Assert.Equal(1, PlayerPrefs.GetInt("fullscreen"));
    }

    [Fact]
    public void MapCarouselWrapsBothWaysAndPasswordIsTrimmed()
    {
        Game.Start();
        Game.Run("call MainMenu ShowCreateGame", "frames 1");
        Assert.Equal("Meadow", Game.Text("MapName"));

        // Going back from Meadow wraps to Ruins, and going forward from Ruins wraps back to
        // Meadow.
        Game.Run("call CreateGame ShowPreviousMap");
        Assert.Equal("Ruins", Game.Text("MapName"));
        Assert.Equal("Ruins icon", Game.Find<CreateGame>().mapIcon.sprite.name);
        Game.Run("call CreateGame ShowNextMap");
        Assert.Equal("Meadow", Game.Find<CreateGame>().GetSelectedMap().mapName);

        // Leading and trailing spaces are trimmed, so input made only of spaces gives an empty
        // password.
        Game.Run("type PasswordInput   open sesame  ");
        Assert.Equal("open sesame", Game.Find<CreateGame>().GetPassword());
        Game.Run("type PasswordInput    ");
        Assert.Equal("", Game.Find<CreateGame>().GetPassword());
    }
}
