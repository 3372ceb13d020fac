/*
 * Plays through whole scenes: pausing, arena fights, the manual prompt, the camera effects and the
 * sounds. Until steps the game in 0.1 s slices and reports the final state, and Under counts
 * pieces by the name of their root object, which is how the tests tell the kill counters from the
 * arena floor. Answer finds the latest question in the screen capture and looks the word up in
 * manual.txt beside the test binaries. Mat and Sounds read private materials and the clip names
 * logged to Player.log. The arena test hooks static events on KillCounter and Arena and always
 * removes them in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The game paused, arena mode, the manual prompt, the effects and the sound, through the scenes.
public class SceneTests
{
    // Runs frames until the condition holds or the game time is up.
    private static bool Until(Func<bool> done, float seconds)
    {
        // The loop may overrun the limit by less than one 0.1 s step.
        for (var t = 0f; t < seconds && !done(); t += 0.1f)
            Host.Run(0.1f);
        // The condition is checked again after the last step, so a condition met on the final
        // frame still returns true; callers may assert the result or ignore it.
        return done();
    }

    private static int Under(string root)
    {
        // Roots in use are "Left kills", "Right kills", "Arena" and "Prefabs"; a piece belongs to
        // whichever of these holds it.
        return Host.FindAll<ArenaPlayer>().Count(p => p.transform.root.name == root);
    }

    // The answer to the last question on the screen, from the manual as a player reads it, as keys to type.
    private static string Answer(Game game)
    {
        // Last() takes the newest question, so after a wrong answer the repeated one is used;
        // group 1 is the page number and group 2 the word index, both starting at 1, hence the -1
        // below.
        var q = Regex.Matches(game.Screen.ToString(), @"page (\d+) of the manual and enter the (\d+)th word").Last().Groups;
        // Pages are separated by a line holding three dashes; for "page 2" and "5th word" the code
        // takes pages[1] and then the word at index 4.
        var pages = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "manual.txt")).Split("\n---\n");
        var word = Regex.Split(pages[int.Parse(q[1].Value) - 1], "\\W+")[int.Parse(q[2].Value) - 1];
        // Type treats every space-separated token as one key, so a word such as "cat" becomes "c a
        // t".
        return string.Join(" ", word.ToLower().ToCharArray());
    }

    // What a camera effect hands the renderer: its private material (nothing public shows it).
    private static Material Mat(Component effect)
    {
        // The field is looked up on the runtime type of the component, so any effect holding a
        // private instance field named material works.
        return (Material)effect.GetType().GetField("material", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(effect);
    }

    private static string Sounds(Game game)
    {
        // 20 is the length of "AudioSource: played ", which leaves only the clip name, in the
        // order the clips were played.
        return string.Join(",", game.Log.Split('\n').Where(l => l.StartsWith("AudioSource: played ")).Select(l => l.Substring(20)));
    }

    [Fact]
    public void EscPausesWithTheMessageXThenReturnsToMenuSpaceCyclesColours()
    {
        using (var game = new Game("MainMenu"))
        {
            game.Type("LeftControl", "LeftControl", "wait 3");   // Chess, 2 Players
            // The colours are captured before Space, so the asserts show that one press changes
            // both sides.
            var (left, right) = (PlayerColor.Player1, PlayerColor.Player2);
            game.Type("Space", "X");   // X does nothing while the game runs
            Assert.NotEqual(left, PlayerColor.Player1);
            Assert.NotEqual(right, PlayerColor.Player2);
            Assert.Equal("Board", Host.ActiveScene);

            game.Type("Escape");
            // EndsWith makes the pause message the latest text written to the screen.
            Assert.EndsWith("Message: PAUSED: Esc to play on, X for the main menu\n", game.Screen.ToString());
            Assert.Equal(0, Time.timeScale);
            Assert.False(Host.QuitRequested);
            game.Type("Escape");
            Assert.Equal(1, Time.timeScale);
            Assert.False(Host.Find("Message").activeSelf);

            // X while paused leaves for the main menu, and the time scale must be back at 1 there.
            game.Type("Escape", "X", "wait 1");
            Assert.Equal("MainMenu", Host.ActiveScene);
            Assert.Equal(1, Time.timeScale);
            Assert.EndsWith("Button: Quit\n", game.Screen.ToString());
        }
    }

    [Fact]
    public void ArenaWithNoPlayersFillsCountersLoserSidePicksAgainUntilOneSideIsOut()
    {
        using (var game = new Game("MainMenu"))
        {
            GameSettings.Allow0 = true;
            game.Type("S LeftControl", "S S LeftControl");   // Arena, 0 Players
            // Each side's six pieces fill its own kill counter, and the next line checks that none
            // sits under the other side's.
            Assert.True(Until(() => Under("Left kills") == 6 && Under("Right kills") == 6, 5));
            Assert.DoesNotContain(Host.FindAll<ArenaPlayer>(), p => p.transform.root.name == (p.Left ? "Right kills" : "Left kills"));

            var picks = new List<bool>();
            var losers = new List<bool>();
            KillCounter.onArenaSelectHandler pick = p => picks.Add(p.Left);
            Arena.ArenaBattleEndHandler lost = p => losers.Add(p.Left);
            KillCounter.onArenaSelect += pick;
            Arena.OnArenaBattleEnd += lost;
            try
            {
                // Up to 150 s of game time is allowed for the whole run of fights to end and
                // return to the menu.
                Until(() => Host.ActiveScene == "MainMenu", 150);
            }
            finally
            {
                KillCounter.onArenaSelect -= pick;
                Arena.OnArenaBattleEnd -= lost;
            }
            Assert.Equal("MainMenu", Host.ActiveScene);
            Assert.NotEqual(picks[0], picks[1]);   // one fighter each
            // Two opening picks plus one after every loss except the last gives losers + 1 picks;
            // for example, 8 losses mean 9 picks.
            Assert.Equal(losers.Count + 1, picks.Count);
            // The side that lost fight i is the one that makes pick i + 2.
            for (var i = 0; i + 2 < picks.Count; i++)
                Assert.Equal(losers[i], picks[i + 2]);
            // The final loser's side lost all six of its pieces, while the other side lost between
            // none and five.
            Assert.Equal(6, losers.Count(l => l == losers.Last()));
            Assert.InRange(losers.Count(l => l != losers.Last()), 0, 5);
        }
    }

    [Fact]
    public void ArenaPickWithKeysIgnoresAnEmptySlotAndBringsTheChosenFighters()
    {
        using (var game = new Game("MainMenu"))
        {
            game.Type("S LeftControl", "LeftControl", "wait 4");   // Arena, 2 Players
            // LeftControl on the empty starting slot must not bring anyone into the arena.
            game.Type("LeftControl", "wait 1");   // the cursor starts on an empty slot
            Assert.Equal(0, Under("Arena"));
            // The left side moves one slot and picks its King; the right side moves its cursor and
            // picks its Queen.
            game.Type("D", "LeftControl", "RightArrow DownArrow", "RightControl", "wait 1");
            Assert.Contains("Left name: King\nRight name: King\nRight name: Queen\n", game.Screen.ToString());
            var fighters = Host.FindAll<ArenaPlayer>().Where(p => p.transform.root.name == "Arena").ToList();
            Assert.Equal(new[] { "King True", "Queen False" }, fighters.Select(p => p.PieceName + " " + p.Left).OrderBy(s => s));
            // Once the King has left, five pieces remain under the left kill counter.
            Assert.Equal(5, Under("Left kills"));
            Assert.Contains("AudioSource: played UI_Move", game.Log);   // the kill counter's cursor sounds
        }
    }

    [Fact]
    public void ArenaAIBringsAFighterWhileTheOtherSideBrowsesItsOwnKillCounter()
    {
        using (var game = new Game("MainMenu"))
        {
            UnityEngine.Random.InitState(1);   // the AI's first steps then leave its cursor on an empty slot
            game.Type("S LeftControl", "S LeftControl");   // Arena, 1 Player: the AI is the right side
            // This builds one line, "wait 2 D wait 0.2 S ...", with 15 presses of S while the AI
            // chooses.
            game.Type("wait 2 D" + string.Concat(Enumerable.Repeat(" wait 0.2 S", 15)));   // the left player browses meanwhile
            Assert.True(Until(() => Under("Arena") == 1, 5));
            Assert.False(Host.FindAll<ArenaPlayer>().Single(p => p.transform.root.name == "Arena").Left);
            // The AI's fighter came from the right counter, which drops from six to five.
            Assert.Equal(5, Under("Right kills"));
        }
    }

    [Fact]
    public void ManualPromptRefusesAWrongWordAsksAgainAndTakesTheRightOne()
    {
        using (var game = new Game("ManualPrompt"))
        {
            // The two Q presses give the input "qq", which is refused.
            game.Type("Q Q Return", "wait 1");
            var screen = game.Screen.ToString();
            Assert.Contains("Input: qq\nQuestion: INCORRECT. PLEASE TRY AGAIN.\n", screen);
            // The question appears twice: once at the start and once more after the refusal.
            Assert.Equal(2, Regex.Matches(screen, "Question: Turn to page").Count);
            Assert.True(GameSettings.Demo);

            game.Type(Answer(game) + " Return", "wait 1");
            Assert.EndsWith("Question: THANK YOU\n", game.Screen.ToString());
            // The right word turns Demo off and hides the input field.
            Assert.False(GameSettings.Demo);
            Assert.False(Host.Find("Input").activeSelf);
        }
    }

    [Fact]
    public void ManualPromptBackspaceEditsTheWordAndKeypadEnterSubmits()
    {
        using (var game = new Game("ManualPrompt"))
        {
            var answer = Answer(game);
            // The answer is typed with an extra Z, which Backspace then removes before KeypadEnter
            // submits.
            game.Type(answer + " Z Backspace", "KeypadEnter", "wait 1");
            var word = answer.Replace(" ", "");
            // The screen shows the input with the z, then without it, then the thanks.
            Assert.Contains("Input: " + word + "z\nInput: " + word + "\nQuestion: THANK YOU\n", game.Screen.ToString());
            Assert.False(GameSettings.Demo);
        }
    }

    [Fact]
    public void EffectsRunInTheScenesFromLoadingToArena()
    {
        using (var game = new Game("MainMenu"))
        {
            Host.LoadScene("Loading");   // distortion fades from 10000x its amplitude
            Host.Frame();
            var distortion = Mat(Game.One<ScreenDistortionEffect>());
            // At 10000 times 0.002 the starting amplitude is 20; one frame in it has already
            // dropped a little, hence the range 15 to 20.
            Assert.InRange(distortion.GetFloat("_Amplitude"), 15, 20);
            game.Type("wait 1");
            Assert.Equal(0.002f, distortion.GetFloat("_Amplitude"), 5);

            Host.Tap(KeyCode.Space);
            while (Host.ActiveScene != "MainMenu")
                Host.Frame();
            // One more frame after the switch gives a frame on which the button box has just
            // started drawing.
            Host.Frame();
            var box = Host.Find("Chess").GetComponent<MainMenuButton>().GetComponentInChildren<LineRenderer>();
            Assert.False(box.loop);   // drawn out from its first corner
            // The fourth corner still sits at the first one, and after the twelve frames below it
            // has reached (-1.5, 0.4) with the loop closed.
            Assert.Equal(box.GetPosition(0), box.GetPosition(3));
            var menu = Host.Find("Menu").transform.localEulerAngles;
            var shader = Game.One<CameraShader>();
            var intensity = new HashSet<float>();
            for (var i = 0; i < 12; i++, Host.Frame())
                intensity.Add(Mat(shader).GetFloat("_Intensity"));
            Assert.True(box.loop);
            Assert.Equal(new Vector3(-1.5f, 0.4f), box.GetPosition(3));
            Assert.NotEqual(menu, Host.Find("Menu").transform.localEulerAngles);   // floater
            Assert.Contains(1f, intensity);   // audio toy: silence decays and restores the intensity
            Assert.True(intensity.Min() < 1);
            Assert.Equal("Bloom", Mat(shader).shader.name);

            // Options, then Reticle and Paper, after which the shader named Paper replaces Bloom.
            game.Type("S S LeftControl", "S LeftControl", "S S S S S LeftControl");   // Options: Reticle, Paper
            Assert.Equal("Paper", Mat(shader).shader.name);
            game.Type("S S S S LeftControl", "LeftControl", "LeftControl", "wait 3");   // Back; Chess, 2 Players
            // The Board scene brings its own CameraShader, which must pick up Paper as well.
            shader = Game.One<CameraShader>();
            Assert.Equal("Paper", Mat(shader).shader.name);

            game.Type("W", "LeftControl", "S S", "LeftControl", "D", "LeftControl");   // Boost: a pawn is promoted
            var tile = Host.Find("Tile 0,0").GetComponent<LineRenderer>();
            var widths = new HashSet<float>();
            float boost = 0, explosions = 0;
            for (var i = 0; i < 300; i++, Host.Frame())
            {
                // The boost is how far the material's intensity rises above the component's own
                // Intensity value.
                boost = Math.Max(boost, Mat(shader).GetFloat("_Intensity") - shader.Intensity);
                widths.Add(tile.widthMultiplier);
                explosions = Math.Max(explosions, Host.FindAll<SelfCleaningParticleSystem>().Count(p => p.gameObject.activeInHierarchy));
            }
            // The boost peaks between 2 and 2.5 and is back to the base value within the 300
            // frames.
            Assert.InRange(boost, 2, 2.5f);
            Assert.Equal(0, Mat(shader).GetFloat("_Intensity") - shader.Intensity, 3);
            // There is at most one active explosion at a time, and it is gone by the end.
            Assert.Equal(1, explosions);
            Assert.DoesNotContain(Host.FindAll<SelfCleaningParticleSystem>(), p => p.gameObject.activeInHierarchy);
            Assert.True(widths.Count > 10);   // jitter

            ChessInput.LeftAI = ChessInput.RightAI = true;
            Host.LoadScene("Arena");
            Assert.True(Until(() => Under("Arena") == 2, 10));
            // Only fighters in the arena show their reticle line; pieces on the counters do not,
            // and the Prefabs root is left out.
            foreach (var p in Host.FindAll<ArenaPlayer>().Where(p => p.transform.root.name != "Prefabs"))
                Assert.Equal(p.transform.root.name == "Arena",
                    p.GetComponentInChildren<AreaPlayerReticle>().GetComponentInChildren<LineRenderer>().gameObject.activeSelf);

            Host.LoadScene("Loading");
            // Escape on the Loading scene requests a quit.
            game.Type("Escape");
            Assert.True(Host.QuitRequested);
        }
    }

    [Fact]
    public void EachSoundEventPlaysItsClip()
    {
        using (var game = new Game("MainMenu"))
        {
            game.Type("LeftControl", "LeftControl", "wait 3");   // Chess, 2 Players
            game.Type("W", "LeftControl", "S", "LeftControl", "D", "LeftControl", "wait 4");   // the bishop heals a pawn
            var heal = Sounds(game);   // cursor, pick up, menu (PlayerUI), choose, cursor, target, end of turn
            Assert.Equal("UI_Move,Left_Move,UI_Move,Left_Move,UI_Move,Left_Move,Bonus_HP,Bonus_XP", heal);

            game.Type("LeftArrow", "RightControl", "LeftArrow", "RightControl", "wait 4");   // a right pawn moves
            // Only the clips played since the heal are compared, by cutting off the part already
            // checked.
            var move = Sounds(game).Substring(heal.Length);
            Assert.Contains("Right_Move", move);
            Assert.DoesNotContain("Left_Move", move);

            game.Type("W W W", "LeftControl", "S", "LeftControl", "LeftControl", "wait 6");   // the rook's archers
            var all = Sounds(game);
            // Each "Arrow Hit" line on the screen matches exactly one Archer_Shot sound.
            Assert.Equal(Regex.Matches(game.Screen.ToString(), ": Arrow Hit").Count, Regex.Matches(all, "Archer_Shot").Count);
            // Over the whole test, every SFX_ID name is played at least once, and no other name
            // appears.
            Assert.Equal(Enum.GetNames(typeof(AudioClipPlayer.SFX_ID)).OrderBy(n => n), all.Split(',').Distinct().OrderBy(n => n));
        }
    }
}
