/*
 * Drives the loading scene and the main menus through the Game harness. Each test builds a Game,
 * types key, pad and wait lines, then checks which menus are active, the selected button, the
 * captured screen text, the GameSettings statics, Player.log and the rad.cfg written into the
 * game's data folder. Restart stands in for a later launch: it is a fresh Game with a new data
 * folder, so tests that check persistence read the cfg text inside the first using block and hand
 * it across the Host.Reset that Dispose performs.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// activeInHierarchy is false whenever a parent is inactive, so a menu counts as hidden when
    /// its whole branch is hidden; the remap test below uses activeSelf where that difference
    /// matters.
    /// </summary>
    private static bool Shown(string name) { return Host.Find(name).activeInHierarchy; }

    private static string Selected()
    {
        // Single throws unless exactly one MainMenuButton reports Selected, so every call also
        // asserts that the menu has a single selection.
        return Host.FindAll<MainMenuButton>().Single(b => b.Selected).name;
    }

    private static string LeftControls()
    {
        // Removing carriage returns lets the text be compared with the "\n"-joined expected
        // constants whatever line endings the text component holds.
        return Host.Find("Left controls").GetComponent<TMPro.TMP_Text>().text.Replace("\r", "");
    }

    private static string LogOf(Game game)
    {
        // Before anything is logged the file may not exist, and File.ReadAllText behind game.Log
        // would throw; an empty string is returned instead.
        return File.Exists(Path.Combine(game.Data, "Player.log")) ? game.Log : "";
    }

    private static string Cfg(Game game) { return Path.Combine(game.Data, "rad.cfg"); }

    // A new start of the program on the data folder left by an earlier one.
    private static Game Restart(string cfgText)
    {
        // The Loading scene comes first and the cfg is written only afterwards, so the file is in
        // place before MainMenu is loaded by the next line.
        var game = new Game("Loading");
        File.WriteAllText(Path.Combine(Host.DataPath, "rad.cfg"), cfgText);
        Host.LoadScene("MainMenu");
        Host.Run(0.5f);
        return game;
    }

    [Fact]
    public void LoadingHidesCursorSetsDemoAndLoadsMainMenuOnAKeyAfterItsDelay()
    {
        using (var game = new Game("Loading"))
        {
            // Demo is cleared and the cursor shown first, so the asserts after reloading Loading
            // prove that the scene itself sets them.
            GameSettings.Demo = false;
            Cursor.visible = true;
            Host.LoadScene("Loading");
            Host.Run(0.5f);
            Assert.False(Cursor.visible);
            Assert.True(GameSettings.Demo);
            game.Type("Space", "wait 2");   // the key within the delay does not count
            Assert.Equal("Loading", Host.ActiveScene);
            // A second Space, now past the delay, is accepted and leads to the main menu.
            game.Type("Space");
            Assert.Equal("MainMenu", Host.ActiveScene);
            Assert.Contains("Button: Chess", game.Screen.ToString());
        }
    }

    [Fact]
    public void MenusAreReachedWithEitherPlayersKeysEscapeLeadsBackAndQuitEnds()
    {
        using (var game = new Game("MainMenu"))
        {
            game.Type("wait x PAD 0 AXIS y 1 PAD 2 AXIS 0 1 PAD b BUTTON 0");   // reported as unknown words, the game goes on
            // The buttons run Chess, Arena, Options from the top, as the pad test below shows, so
            // two downward steps and a press open Options.
            game.Type("S S LeftControl");
            Assert.True(Shown("Options menu"));
            Assert.False(Shown("Root menu"));
            // The last argument is a precision of one decimal place, so the camera must be within
            // about 0.05 of x = -20.
            Assert.Equal(-20f, Camera.main.transform.position.x, 1);   // the camera went there
            game.Type("Escape");
            Assert.True(Shown("Root menu"));
            Assert.False(Shown("Options menu"));
            // The arrow keys and RightControl belong to the right player, so this line shows that
            // the second player's keys drive the menu too.
            game.Type("DownArrow DownArrow DownArrow RightControl");
            Assert.True(Shown("Controls menu"));
            game.Type("Escape", "S S S S S W LeftControl");
            Assert.True(Shown("Resolution menu"));
            game.Type("Escape", "RightControl");
            Assert.True(Shown("Play menu"));
            game.Type("DownArrow DownArrow LeftControl");   // the play menu's Back
            Assert.True(Shown("Root menu"));
            Assert.False(Host.QuitRequested);
            game.Type("S S S S S LeftControl");
            // Quitting only sets Host.QuitRequested, so the test can still check it afterwards.
            Assert.True(Host.QuitRequested);
        }
    }

    [Fact]
    public void OptionCheckBoxesToggleTheirSettingsSwitchTheEffectsAndSaveOnBack()
    {
        using (var game = new Game("MainMenu"))
        {
            // Demo is left out because it is not toggled from this menu; it stays true, as the
            // Game constructor set it.
            var settings = Enum.GetValues(typeof(GameSettings.Setting)).Cast<GameSettings.Setting>()
                .Where(s => s != GameSettings.Setting.Demo).ToArray();
            var before = settings.Select(GameSettings.Check).ToArray();
            // The joined string becomes one line, "LeftControl S LeftControl S ...", pressing each
            // check box once and stepping down between them, one press per remaining Setting
            // value.
            game.Type("S S LeftControl", string.Join(" S ", settings.Select(s => "LeftControl")));
            // Every setting must have flipped relative to its value before the presses, whatever
            // that value was.
            Assert.Equal(before.Select(b => !b), settings.Select(GameSettings.Check));
            Assert.True(GameSettings.Demo);
            Assert.Contains("Reticle check: on", game.Screen.ToString());
            // The toggles reach the live components as well as the statics: all three were enabled
            // under the constructor's settings.
            Assert.False(Game.One<Floater>().enabled);
            Assert.False(Game.One<CameraShader>().enabled);
            Assert.False(Game.One<AudioToy>().enabled);
            // Nothing is written while the Options menu is still open; the file appears only when
            // Back is chosen.
            Assert.False(File.Exists(Cfg(game)));
            game.Type("S LeftControl");   // Back
            Assert.True(Shown("Root menu"));
            var cfg = File.ReadAllText(Cfg(game));
            // Magic started true and Allow0 false in the constructor, so these are the flipped
            // values in the saved JSON.
            Assert.Contains("\"Magic\":false", cfg);
            Assert.Contains("\"Allow0\":true", cfg);
        }
    }

    [Fact]
    public void ResolutionAndQualityButtonsSetTheScreenAndTheQuality()
    {
        using (var game = new Game("MainMenu"))
        {
            // full screen 1280, 1920, 2560; exclusive the same; windowed 1280, 1920; quality High, Medium, Low; Back
            game.Type("S S S S LeftControl", "LeftControl", "S S S S LeftControl", "S S S LeftControl", "S S S LeftControl");
            // LogOf is used so that an absent log produces a failed Contains rather than an
            // exception.
            var log = LogOf(game);
            Assert.Contains("Screen: 1280 x 720 FullScreenWindow", log);
            Assert.Contains("Screen: 1920 x 1080 ExclusiveFullScreen", log);
            Assert.Contains("Screen: 1920 x 1080 Windowed", log);
            Assert.Contains("QualitySettings: Low", log);
            // The last screen choice was windowed and the last quality choice Low, which is
            // quality level 0.
            Assert.Equal(FullScreenMode.Windowed, UnityEngine.Screen.fullScreenMode);
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            game.Type("S LeftControl");
            Assert.True(Shown("Root menu"));
        }
    }

    [Fact]
    public void ControlsAreRemappedFromThePadResetAndTheSavedMappingComesBack()
    {
        // Both constants are the lines that follow the heading in the left controls text, one per
        // control, with the two axes of a stick joined by " / ".
        const string remapped = "move AXIS 2 / AXIS 5 INV\nselect BUTTON 3\naim NOT USED / NOT USED\nattack BUTTON 3\nsecondary NOT USED";
        const string defaults = "move AXIS 0 / AXIS 1\nselect BUTTON 0\naim AXIS 3 / AXIS 4\nattack BUTTON 0\nsecondary BUTTON 1";
        string cfg;
        using (var game = new Game("MainMenu"))
        {
            game.Type("S S S LeftControl", "LeftControl");   // Controls, Remap left
            // While a remap is running, the buttons are hidden and the prompt takes their place.
            Assert.False(Shown("Controls buttons"));
            // the other pad is not read for the left side
            game.Type("PAD 1 AXIS 0 1", "PAD 0 AXIS 2 1", "PAD 0 AXIS 2 0 PAD 1 AXIS 0 0 wait 1.5",
                "PAD 0 AXIS 5 -1", "PAD 0 AXIS 5 0 wait 1.5", "Space wait 2", "Space wait 2", "PAD 0 BUTTON 3 wait 0.5", "Space wait 1");
            var screen = game.Screen.ToString();
            Assert.Contains("Controls message: Got it", screen);
            Assert.Contains("Controls message: Release all controls", screen);
            // In the expected text, axis 5 pushed to -1 is stored with INV, and the controls
            // skipped with Space read NOT USED.
            Assert.Contains("Left controls: LEFT PLAYER (keys W A S D, Left Ctrl)\n" + remapped, screen.Replace("\r", ""));
            Assert.True(Shown("Controls buttons"));
            Assert.False(Shown("Controls message"));
            game.Type("S S S S LeftControl");   // Back saves
            // Back writes the mapping into rad.cfg, with the left X axis under the key
            // Map_LEFT_X_L.
            Assert.Contains("\"Map_LEFT_X_L\":\"PAD 0 AXIS 2\"", File.ReadAllText(Cfg(game)));
            game.Type("S S S LeftControl", "S LeftControl");   // Controls, Reset left
            Assert.EndsWith(defaults, LeftControls());
            // Reset restores the defaults both in memory and in the displayed text.
            Assert.Equal("PAD 0 AXIS 0", ChessInputMapping.LookUp(ChessInput.Label.LEFT_X, true));
            // This text is read after Reset with no Back in between, and the restart below expects
            // the remapped values, so the reset never reaches the file.
            cfg = File.ReadAllText(Cfg(game));
        }
        using (var game = Restart(cfg))
        {
            Assert.Equal("PAD 0 AXIS 5 INV", ChessInputMapping.LookUp(ChessInput.Label.LEFT_Y, true));
            Assert.EndsWith(remapped, LeftControls());
        }
    }

    [Fact]
    public void PlayStartsChessAgainstTheRightAIOrTheArenaWithNoPlayers()
    {
        using (var game = new Game("MainMenu"))
        {
            // Chess, then the second entry of the play menu, 1 Player, which gives the right side
            // to the AI.
            game.Type("LeftControl", "S LeftControl");
            Assert.Equal("Board", Host.ActiveScene);
            Assert.False(ChessInput.LeftAI);
            Assert.True(ChessInput.RightAI);

            GameSettings.Allow0 = true;
            // Escape then X goes back to the main menu; Arena, then the third entry, 0 Players,
            // which is only offered because Allow0 was set above.
            game.Type("Escape", "X", "S LeftControl", "S S LeftControl");
            Assert.Equal("Arena", Host.ActiveScene);
            Assert.True(ChessInput.LeftAI);
            Assert.True(ChessInput.RightAI);
        }
    }

    [Fact]
    public void SelectionMovesOneStepPerPushOfEitherPadAndSkipsInactiveButtons()
    {
        using (var game = new Game("MainMenu"))
        {
            Assert.Equal("Chess", Selected());
            game.Type("PAD 0 AXIS 1 0.4", "PAD 0 AXIS 1 1", "wait 1");   // under half way nothing; held: one step
            Assert.Equal("Arena", Selected());
            // Once pad 0 is released, pad 1 pushed down moves the selection as well.
            game.Type("PAD 0 AXIS 1 0", "PAD 1 AXIS 1 1");
            Assert.Equal("Options", Selected());
            // A negative axis value moves the selection up, back to Arena.
            game.Type("PAD 1 AXIS 1 0", "PAD 1 AXIS 1 -1", "PAD 1 AXIS 1 0");
            Assert.Equal("Arena", Selected());
            game.Type("PAD 1 BUTTON 0");
            Assert.True(Shown("Play menu"));
            Assert.False(Shown("0 Players"));   // Allow0 is off
            // Two steps down land on Back, passing over the hidden 0 Players button.
            game.Type("S S");
            Assert.Equal("Back", Selected());
        }
    }

    [Fact]
    public void EscapeDuringARemapStopsItAndKeepsTheMapping()
    {
        using (var game = new Game("MainMenu"))
        {
            // The pad axis is moved after Escape has ended the remap, so it must not be recorded.
            game.Type("S S S LeftControl", "LeftControl", "Escape", "PAD 0 AXIS 2 1", "wait 1");
            Assert.True(Shown("Root menu"));
            Assert.Equal("PAD 0 AXIS 0", ChessInputMapping.LookUp(ChessInput.Label.LEFT_X, true));
            // activeSelf is used here because the whole Controls menu is hidden behind the Root
            // menu, which would make activeInHierarchy false for both objects.
            Assert.True(Host.Find("Controls buttons").activeSelf);
            Assert.False(Host.Find("Controls message").activeSelf);
        }
    }

    [Fact]
    public void SavedSettingsAreLoadedAtTheNextStart()
    {
        string cfg;
        using (var game = new Game("MainMenu"))
        {
            game.Type("S S LeftControl", "S LeftControl", "S S S S LeftControl", "S S S S S LeftControl");   // Reticle, Bloom, Back
            cfg = File.ReadAllText(Cfg(game));
        }
        using (var game = Restart(cfg))
        {
            // Magic was never touched and keeps its default; with Bloom off the CameraShader is
            // disabled, while AudioToy stays enabled.
            Assert.True(GameSettings.Reticle);
            Assert.False(GameSettings.Bloom);
            Assert.True(GameSettings.Magic);
            Assert.False(Game.One<CameraShader>().enabled);
            Assert.True(Game.One<AudioToy>().enabled);
        }
    }

    [Fact]
    public void ABadRadCfgIsIgnored()
    {
        using (var game = Restart("this is not JSON {"))
        {
            // Unreadable JSON leaves the defaults in place, writes no exception to the log, and
            // the menu keeps working.
            Assert.True(GameSettings.Magic);
            Assert.False(GameSettings.Reticle);
            Assert.Equal("PAD 0 AXIS 0", ChessInputMapping.LookUp(ChessInput.Label.LEFT_X, true));
            Assert.DoesNotContain("Exception", LogOf(game));
            game.Type("S S LeftControl");
            Assert.True(Shown("Options menu"));
        }
    }
}
