/*
 * Builds each scene from code when the host loads it by name. Register maps scene names to builder
 * methods. Each builder creates GameObjects with Obj, attaches components with Add, and fills
 * their fields through Set, which finds fields by name with reflection. Objects built first, such
 * as prefab holders, tiles, selections, help texts and player UIs, are passed as field values to
 * components built later, so the order of calls inside a builder matters. Shared helpers (Text,
 * Line, Square, Button, MainCamera) make the visible pieces out of TextMeshPro labels and
 * LineRenderer outlines.
 */
using System;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;

// The project's scenes. Unity's scene and prefab files are not part of the scripts, so each builder creates its
// scene's objects from the project's own classes and sets their serialized fields by name, as Unity's loader does.
// Prefabs are kept under an inactive holder. Shaders, sounds and sprites are blank placeholders (missing art).
public static class Scenes
{
    /// <summary>
    /// The names registered here are the strings Host.LoadScene accepts; Program loads "Loading"
    /// unless its first argument names another one.
    /// </summary>
    public static void Register()
    {
        Host.RegisterScene("Loading", LoadingScene);
        Host.RegisterScene("MainMenu", MainMenuScene);
        Host.RegisterScene("Board", BoardScene);
        Host.RegisterScene("Arena", ArenaScene);
        Host.RegisterScene("ManualPrompt", ManualPromptScene);
    }

    private static void LoadingScene()
    {
        var camera = MainCamera(0, 0);
        // Fields are given as alternating name/value pairs that Add hands to Set, so a misspelled
        // name throws MissingFieldException while the scene is built.
        Add<ScreenDistortionEffect>(camera, "shader", Shader.Find("Distortion"), "amplitude", 0.002f,
            "frequency", 20f, "variance", 1f, "doFade", true);
        Text("Title", null, "PROGRAM", 0, 1);
        Text("Prompt", null, "press any key", 0, -1);
        Add<Loading>(Obj("Loading"), "delay", 1f, "cracked", false, "keyPress", true);
        Add<Quiter>(Obj("Quiter"));
    }

    /// <summary>
    /// Every element the player can step through is collected into buttons, in navigation order:
    /// root menu, play menu, options rows, then controls; that order becomes UIInput's list.
    /// </summary>
    private static void MainMenuScene()
    {
        var prefabs = Prefabs();
        // Built under the inactive Prefabs holder, so it never shows; MainMenu receives it as
        // pf_button, and it is not in the UIInput list.
        var button = Button(prefabs.transform, "Button", MainMenu.MenuAction.toRoot, 0, 0);
        var menu = Obj("Menu");
        var floater = Add<Floater>(menu, "ready", true);
        Effects(MainCamera(0, 0), floater);

        var root = Obj("Root menu", menu.transform);
        var buttons = new System.Collections.Generic.List<MonoBehaviour>
        {
            Button(root.transform, "Chess", MainMenu.MenuAction.toPlayerSelect, 0, 2.5f, "Board"),
            Button(root.transform, "Arena", MainMenu.MenuAction.toPlayerSelect, 0, 1.5f, "Arena"),
            Button(root.transform, "Options", MainMenu.MenuAction.toOptions, 0, 0.5f),
            Button(root.transform, "Controls", MainMenu.MenuAction.toControls, 0, -0.5f),
            Button(root.transform, "Resolution", MainMenu.MenuAction.toResolution, 0, -1.5f),
            Button(root.transform, "Quit", MainMenu.MenuAction.Quit, 0, -2.5f)
        };

        // Each submenu sits 20 units off in its own direction: play to the right, options to the
        // left, controls above, resolution below.
        var play = Obj("Play menu", menu.transform, 20, 0);
        buttons.Add(Button(play.transform, "2 Players", MainMenu.MenuAction.toNextScene, 0, 1.5f));
        var one = Button(play.transform, "1 Player", MainMenu.MenuAction.toNextScene, 0, 0.5f);
        // One player: only the right side is flagged as AI; the zero-player button below flags
        // both sides.
        one.RightAI = true;
        buttons.Add(one);
        // The zero-player button gets its own parent object, which MainMenu receives as
        // playerSelectZero.
        var zero = Obj("Zero players", play.transform);
        var none = Button(zero.transform, "0 Players", MainMenu.MenuAction.toNextScene, 0, -0.5f);
        none.LeftAI = none.RightAI = true;
        buttons.Add(none);
        buttons.Add(Button(play.transform, "Back", MainMenu.MenuAction.toRoot, 0, -1.5f));

        var options = Obj("Options menu", menu.transform, -20, 0);
        var row = 0;
        // One row per GameSettings.Setting value except Demo; rows start at y 4.5 and drop 1 each,
        // so with three rows shown they sit at 4.5, 3.5 and 2.5 and Back lands at 1.5.
        foreach (GameSettings.Setting setting in Enum.GetValues(typeof(GameSettings.Setting)))
        {
            if (setting == GameSettings.Setting.Demo)
                continue;
            var box = Obj(setting.ToString(), options.transform, -2, 4.5f - row++);
            Text("Option", box.transform, setting.ToString(), 1, 0);
            Square(Obj("Box", box.transform), 0.3f);
            // The "on" label starts inactive and is handed to the check box as its check object.
            var check = Text(setting + " check", box.transform, "on", 0, 0).gameObject;
            check.SetActive(false);
            buttons.Add(Add<GameSettingCheckBox>(box, "check", check, "Setting", setting));
        }
        buttons.Add(Button(options.transform, "Back", MainMenu.MenuAction.toRoot, 0, 4.5f - row));

        var controls = Obj("Controls menu", menu.transform, 0, 20);
        var leftControls = Text("Left controls", controls.transform,
            "LEFT PLAYER (keys W A S D, Left Ctrl)\nmove {0}\nselect {1}\naim {2}\nattack {3}\nsecondary {4}", -4, 2);
        var rightControls = Text("Right controls", controls.transform,
            "RIGHT PLAYER (keys arrows, Right Ctrl)\nmove {0}\nselect {1}\naim {2}\nattack {3}\nsecondary {4}", 4, 2);
        // Starts inactive; MainMenu receives it as controlMsg.
        var controlMsg = Text("Controls message", controls.transform, "", 0, -1);
        controlMsg.gameObject.SetActive(false);
        var controlButtons = Obj("Controls buttons", controls.transform);
        for (var side = 0; side < 2; side++)
        {
            // side 0 builds the left buttons at x -4 and side 1 the right ones at x 4; remap sits
            // at y -2 and reset just below.
            var remap = Button(controlButtons.transform, side == 0 ? "Remap left" : "Remap right", MainMenu.MenuAction.remapControls, side == 0 ? -4 : 4, -2);
            var reset = Button(controlButtons.transform, side == 0 ? "Reset left" : "Reset right", MainMenu.MenuAction.resetControls, side == 0 ? -4 : 4, -3);
            // Both buttons of a side carry the side index, 0 or 1, in Data.x.
            remap.Data.x = reset.Data.x = side;
            buttons.Add(remap);
            buttons.Add(reset);
        }
        buttons.Add(Button(controlButtons.transform, "Back", MainMenu.MenuAction.toRoot, 0, -4));

        var resolution = Obj("Resolution menu", menu.transform, 0, -20);
        // This Back button is not added to buttons, so UIInput cannot reach it.
        Button(resolution.transform, "Back", MainMenu.MenuAction.toRoot, 0, -3.5f);

        // Submenus start inactive so only the root menu shows; UIInput ignores a press on a
        // selected button whose object is inactive in the hierarchy.
        foreach (var m in new[] { play, options, controls, resolution })
            m.SetActive(false);
        // ToArray fixes the list order here; MainMenuButton and GameSettingCheckBox entries are
        // mixed in one MonoBehaviour array.
        Add<UIInput>(menu, "buttons", buttons.ToArray());
        Add<MainMenu>(menu, "rootMenu", root, "playerSelectMenu", play, "playerSelectZero", zero,
            "optionsMenu", options, "controlsMenu", controls, "controlsMenuButtons", controlButtons,
            "resolutionMenu", resolution, "pf_button", button, "leftControls", leftControls,
            "rightControls", rightControls, "controlMsg", controlMsg, "transitionTime", 0.5f);
    }

    /// <summary>
    /// Tiles and board are children of Table, so the Floater on Table moves them together.
    /// </summary>
    private static void BoardScene()
    {
        var prefabs = Prefabs();
        var pieces = Pieces(prefabs.transform);
        var tile = TilePrefab(prefabs.transform);
        var table = Obj("Table");
        var floater = Add<Floater>(table);
        var camera = MainCamera(0, 0);
        // ArenaPosition lies 20 units below BoardPosition, matching the Arena object placed at y
        // -20 two lines down.
        Add<CameraBattleHandler>(camera, "BoardPosition", new Vector3(0, 0, -10), "ArenaPosition", new Vector3(0, -20, -10));
        Effects(camera, floater);

        var help = Help();
        var tilesObject = Obj("Tiles", table.transform);
        var selection = Selection(tilesObject);
        var tiles = Add<TileSet>(tilesObject, "tilePF", tile);
        // Index 0 is the left side and index 1 the right, for both arrays; each kill counter is
        // paired with its side's UI and runs with arenaMode off.
        var playerUI = new[] { NewPlayerUI(true, tile, help), NewPlayerUI(false, tile, help) };
        var killCounter = new[] { NewKillCounter(true, tile, playerUI[0], false), NewKillCounter(false, tile, playerUI[1], false) };
        Add<Arena>(Obj("Arena", null, 0, -20), "bounds", new Vector2(5, 3), "startX", 3f);

        // Indices follow Pieces's return order, so pf_Rook takes pieces[2], pf_Bishop pieces[3]
        // and pf_Pawn pieces[5].
        var board = Add<Board>(Obj("Board", table.transform), "splodeBig", Explosion(prefabs.transform, "Explosion"),
            "levelUp", Explosion(prefabs.transform, "Level up"), "tiles", tiles, "tileSelection", selection,
            "pf_Pawn", pieces[5], "pf_King", pieces[0], "pf_Queen", pieces[1], "pf_Bishop", pieces[3],
            "pf_Knight", pieces[4], "pf_Rook", pieces[2], "pf_Demon", pieces[6],
            "leftTimerText", Timer("Left timer", -3), "rightTimerText", Timer("Right timer", 3),
            "playerUI", playerUI, "helpText", help);
        // ChessAI shares the same board, selection and player UI arrays that Board holds.
        Add<ChessAI>(Obj("AI"), "board", board, "tileSelection", selection,
            "playerUI", playerUI, "killCounter", killCounter);
        PauseSettings();
        Audio();
    }

    /// <summary>
    /// The same pieces, player UIs and kill counters as the board scene, but with no Table or
    /// Board; the kill counters run in arena mode and the Arena sits at the origin.
    /// </summary>
    private static void ArenaScene()
    {
        var prefabs = Prefabs();
        var pieces = Pieces(prefabs.transform);
        var tile = TilePrefab(prefabs.transform);
        MainCamera(0, 0);
        var help = Help();
        var playerUI = new[] { NewPlayerUI(true, tile, help), NewPlayerUI(false, tile, help) };
        var killCounter = new[] { NewKillCounter(true, tile, playerUI[0], true), NewKillCounter(false, tile, playerUI[1], true) };
        Add<Arena>(Obj("Arena"), "bounds", new Vector2(5, 3), "startX", 3f);
        // The Demon, pieces[6], is left out of pf_Pieces.
        Add<ArenaController>(Obj("Arena Controller"), "pf_Pieces", new[] { pieces[0], pieces[1], pieces[2], pieces[3], pieces[4], pieces[5] },
            "playerUI", playerUI, "helpText", help, "killCounter", killCounter,
            "playerName", new[] { Text("Left name", null, "", -4, 4), Text("Right name", null, "", 4, 4) });
        // No board or tileSelection is set here, so those ChessAI fields keep their defaults.
        Add<ChessAI>(Obj("AI"), "playerUI", playerUI, "killCounter", killCounter);
        PauseSettings();
        Audio();
    }

    private static void ManualPromptScene()
    {
        MainCamera(0, 0);
        var question = Text("Question", null, "", 0, 1);
        var help = Add<HelpText>(question.gameObject);
        var input = Text("Input", null, "", 0, -1);
        // manual.txt is read from the application's base directory and split into pages at each
        // line holding only ---; RemoveEmptyEntries drops empty pages, and a missing file makes
        // ReadAllText throw while the scene is built.
        var pages = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "manual.txt"))
            .Split("\n---\n", StringSplitOptions.RemoveEmptyEntries);
        // The HelpText sits on the question label and the KeyCapture on the input label.
        Add<ManualPrompt>(Obj("Manual prompt"), "pages", pages, "helpText", help, "keyCapture", Add<KeyCapture>(input.gameObject));
        Add<Quiter>(Obj("Quiter"));
    }

    // The pieces, as prefabs: King, Queen, Rook, Bishop, Knight, Pawn and the Demon, in that order.
    private static ArenaPlayer[] Pieces(Transform holder)
    {
        // One shot prefab serves all ranged pieces: a 0.3-unit horizontal line, which
        // ArenaPlayer.shoot rotates toward the direction of fire.
        var shot = Obj("Shot", holder);
        Line(shot, new Vector3(-0.15f, 0), new Vector3(0.15f, 0));
        // The eight neighbour steps; Reach(around, 7) stores 7 in each step's z for the queen, and
        // Reach(around, 1) stores 1 for the king and demon.
        var around = new[] { V(1, 0), V(-1, 0), V(0, 1), V(0, -1), V(1, 1), V(1, -1), V(-1, 1), V(-1, -1) };
        // Queen: 25 HP, maxXp 0 and no upgrade, ranged (mele false), damage 4, speed 3; the five
        // numbers after the move arrays are the attack, boost, curse, heal and revive values, here
        // 90, 0, 40, 40 and 90.
        var queen = Piece(holder, "Queen", 25, 0, null, false, 4, 3, Reach(around, 7), null, 90, 0, 40, 40, 90,
            Power(ArenaPlayer.MAGIC.Summon, "Summon", "summon a demon warrior to fight an enemy", 1),
            Power(ArenaPlayer.MAGIC.Flip, "Flip", "take control of an enemy warrior", 1),
            Power(ArenaPlayer.MAGIC.Curse, "Curse", "curse an enemy warrior to lose health every turn", 2));
        Set(queen, "shotPF", shot);
        // Each piece's upgrade is the piece built just before it, so the chain runs pawn to knight
        // to bishop to rook to queen; this is why the queen is built first.
        var rook = Piece(holder, "Rook", 20, 25, queen, false, 3, 3, Reach(new[] { V(1, 0), V(-1, 0), V(0, 1), V(0, -1) }, 7), null, 50, 40, 25, 25, 50,
            Power(ArenaPlayer.MAGIC.Archers, "Archers", "rain arrows on the tiles around this warrior", 1),
            Power(ArenaPlayer.MAGIC.Trap, "Trap", "place a trap on a tile", 2));
        Set(rook, "shotPF", shot);
        // Only the rook and the king get castles set.
        Set(rook, "castles", true);
        var bishop = Piece(holder, "Bishop", 12, 20, rook, false, 2, 3, Reach(new[] { V(1, 1), V(1, -1), V(-1, 1), V(-1, -1) }, 7), null, 30, 30, 15, 15, 30,
            Power(ArenaPlayer.MAGIC.Heal, "Heal", "fully restore one of your warriors", 2),
            Power(ArenaPlayer.MAGIC.Boost, "Boost", "replace one of your warriors with a more powerful one", 1));
        Set(bishop, "shotPF", shot);
        var knight = Piece(holder, "Knight", 15, 15, bishop, true, 3, 4,
            Reach(new[] { V(2, 1), V(2, -1), V(-2, 1), V(-2, -1), V(1, 2), V(1, -2), V(-1, 2), V(-1, -2) }, 1), null, 30, 20, 15, 15, 30,
            Power(ArenaPlayer.MAGIC.Project, "Project", "do battle with any enemy warrior", 1));
        // The pawn's nodes are written out with z set directly: (1,0,1) normally and (1,0,2) for
        // its first move, plus the diagonals with 0.
        var pawn = Piece(holder, "Pawn", 10, 10, knight, true, 2, 3, new[] { new Vector3(1, 0, 1), new Vector3(1, 1, 0), new Vector3(1, -1, 0) },
            new[] { new Vector3(1, 0, 2), new Vector3(1, 1, 0), new Vector3(1, -1, 0) }, 10, 20, 5, 5, 10);
        Set(pawn, "pawn", true);
        var king = Piece(holder, "King", 30, 0, null, true, 4, 3, Reach(around, 1), null, 1000, 0, 50, 50, 0,
            Power(ArenaPlayer.MAGIC.Revive, "Revive", "place a fallen warrior back on the board", 1),
            Power(ArenaPlayer.MAGIC.Bless, "Bless", "consecrate a tile against magic", 1));
        Set(king, "king", true);
        Set(king, "castles", true);
        // The demon has no upgrade, no magic and 0 for every value; the summon flag marks it.
        var demon = Piece(holder, "Demon", 20, 0, null, true, 4, 4, Reach(around, 1), null, 0, 0, 0, 0, 0);
        Set(demon, "summon", true);
        return new[] { king, queen, rook, bishop, knight, pawn, demon };
    }

    private static ArenaPlayer Piece(Transform holder, string name, int hp, int xp, ArenaPlayer upgrade, bool mele, int damage,
        float speed, Vector3[] moves, Vector3[] firstMoves, int attack, int boost, int curse, int heal, int revive, params MagicalPower[] magic)
    {
        var piece = Obj(name, holder);
        var sprite = Obj("Sprite", piece.transform);
        Line(sprite, new Vector3(-0.3f, -0.35f), new Vector3(0.3f, -0.35f), new Vector3(0, 0.35f)).loop = true;
        var reticle = Obj("Reticle", piece.transform);
        Add<AreaPlayerReticle>(reticle, "rotationLock", true);
        Line(Obj("Reticle line", reticle.transform), new Vector3(0.6f, 0), new Vector3(0.9f, 0));
        return Add<ArenaPlayer>(piece, "pieceName", name, "maxHp", hp, "maxXp", xp, "upgradePath", upgrade, "mele", mele,
            "meleRange", 1.5f, "speed", speed, "attackCooldown", 0.4f, "shotSpeed", 8f, "damage", damage,
            "attackValue", attack, "boostValue", boost, "curseValue", curse, "healValue", heal, "reviveValue", revive,
            "pathNodes", moves, "firstPathNodes", firstMoves ?? new Vector3[0], "magic", magic, "sprite", sprite.GetComponent<LineRenderer>());
    }

    private static MagicalPower Power(ArenaPlayer.MAGIC id, string name, string help, int count)
    {
        // Created in code as a ScriptableObject instance; Count is the number of uses, which
        // ArenaPlayer.Awake copies into MagicCount.
        var power = ScriptableObject.CreateInstance<MagicalPower>();
        power.Id = id;
        power.Name = name;
        power.HelpText = help;
        power.Count = count;
        return power;
    }

    private static Vector3 V(int x, int y)
    {
        return new Vector3(x, y, 0);
    }

    /// <summary>
    /// Keeps x and y of each step and puts count in z, so (1,-1,0) with count 7 becomes (1,-1,7).
    /// </summary>
    private static Vector3[] Reach(Vector3[] steps, int count)
    {
        var nodes = new Vector3[steps.Length];
        for (var i = 0; i < steps.Length; i++)
            nodes[i] = new Vector3(steps[i].x, steps[i].y, count);
        return nodes;
    }

    private static Tile TilePrefab(Transform holder)
    {
        var tile = Obj("Tile", holder);
        // A 0.9-unit square (half size 0.45); the TextMeshPro is added before the Tile component.
        Square(tile, 0.45f);
        Add<Jitter>(tile);
        tile.AddComponent<TextMeshPro>();
        return Add<Tile>(tile);
    }

    /// <summary>
    /// The cursor is a 1-unit square made as a child of owner; the TileSelection goes on owner and
    /// gets the cursor's LineRenderer.
    /// </summary>
    private static TileSelection Selection(GameObject owner)
    {
        var cursor = Obj("Cursor", owner.transform);
        Square(cursor, 0.5f);
        Add<CursorJitter>(cursor);
        return Add<TileSelection>(owner, "cursor", cursor.GetComponent<LineRenderer>());
    }

    private static PlayerUI NewPlayerUI(bool left, Tile tile, HelpText help)
    {
        // The left UI sits at x -5.5 and the right at 5.5; each gets its own TileSelection and
        // cursor.
        var ui = Obj(left ? "Left UI" : "Right UI", null, left ? -5.5f : 5.5f, 0);
        Selection(ui);
        var border = Obj("Border", ui.transform);
        Square(border, 1);
        Add<Jitter>(border);
        var fill = Obj("Fill", ui.transform);
        // The HP fill and the XP bar are vertical lines from y -1 to 1, the XP bar 1.2 units to
        // the right of the fill.
        Line(fill, new Vector3(0, -1), new Vector3(0, 1));
        var xp = Obj("XP", ui.transform, 1.2f, 0);
        Line(xp, new Vector3(0, -1), new Vector3(0, 1));
        var breakaway = Obj("Breakaway", ui.transform).AddComponent<ParticleSystem>();
        // Set off so the breakaway particles wait until they are started.
        breakaway.playOnAwake = false;
        return Add<PlayerUI>(ui, "border", border.transform, "fill", fill.transform, "fillXp", xp.transform,
            "sprite", Obj("Sprite", ui.transform, 0, 2), "breakaway", breakaway, "left", left, "helpText", help,
            "tilePF", tile, "msg", Text(left ? "Left piece" : "Right piece", ui.transform, "", 0, -2));
    }

    private static KillCounter NewKillCounter(bool left, Tile tile, PlayerUI ui, bool arenaMode)
    {
        // Kill counters sit outside the player UIs, at x -8 and 8.
        var counter = Obj(left ? "Left kills" : "Right kills", null, left ? -8 : 8, 0);
        Selection(counter);
        return Add<KillCounter>(counter, "drawer", Obj("Drawer", counter.transform).transform, "tilePF", tile,
            "playerUI", ui, "arenaMode", arenaMode);
    }

    private static ParticleSystem Explosion(Transform holder, string name)
    {
        var explosion = Obj(name, holder);
        explosion.AddComponent<ParticleSystem>();
        Add<SelfCleaningParticleSystem>(explosion);
        // Returns the ParticleSystem added two lines above.
        return explosion.GetComponent<ParticleSystem>();
    }

    private static HelpText Help()
    {
        // The help text sits at the bottom, y -4.5.
        return Add<HelpText>(Text("Help", null, "", 0, -4.5f).gameObject);
    }

    private static UnityEngine.UI.Text Timer(string name, float x)
    {
        // Timers use the UI Text type, unlike the other labels, and sit at the top, y 4.5.
        return Obj(name, null, x, 4.5f).AddComponent<UnityEngine.UI.Text>();
    }

    private static void PauseSettings()
    {
        var message = Add<HelpText>(Text("Message", null, "PAUSED: Esc to play on, X for the main menu", 0, 0).gameObject);
        Add<Settings>(Obj("Settings"), "message", message);
    }

    private static void Audio()
    {
        var audio = Obj("Audio");
        audio.AddComponent<AudioSource>();
        // One clip per SFX_ID name, in enum order, so AudioClipPlayer can index clips by the
        // numeric id; each clip is 1 sample, 1 channel at 44100 Hz.
        var names = Enum.GetNames(typeof(AudioClipPlayer.SFX_ID));
        var clips = new AudioClip[names.Length];
        for (var i = 0; i < names.Length; i++)
            clips[i] = AudioClip.Create(names[i], 1, 1, 44100, false);
        Add<AudioClipPlayer>(audio, "clips", clips);
    }

    // The main camera's shader, audio toy and the sentinal that switches them (and the floater) by the settings.
    private static void Effects(GameObject camera, Floater floater)
    {
        var shader = Add<CameraShader>(camera, "shader", Shader.Find("Bloom"), "shaderAlt", Shader.Find("Paper"), "Intensity", 1f, "Speed", 1f);
        var toy = Add<AudioToy>(camera, "camShader", shader);
        Add<GameSettingsSentinal>(Obj("Sentinal"), "sentinalSettings", new[]
        {
            Sentinal(GameSettings.Setting.Floater, floater),
            Sentinal(GameSettings.Setting.Bloom, shader),
            Sentinal(GameSettings.Setting.Rainbows, toy)
        });
    }

    private static GameSettingsSentinal.Sentinal Sentinal(GameSettings.Setting setting, MonoBehaviour component)
    {
        // settingOr is given an empty array rather than left null.
        return new GameSettingsSentinal.Sentinal { setting = setting, settingOr = new GameSettings.Setting[0], component = component };
    }

    /// <summary>
    /// label is both the object name and its text; the box is a 3 by 0.8 outline drawn by LineDraw;
    /// scene stays null except on the Chess and Arena buttons.
    /// </summary>
    private static MainMenuButton Button(Transform parent, string label, MainMenu.MenuAction action, float x, float y, string scene = null)
    {
        var button = Obj(label, parent, x, y);
        Text("Button", button.transform, label, 0, 0);
        var box = Obj("Box", button.transform);
        Line(box, new Vector3(-1.5f, -0.4f), new Vector3(1.5f, -0.4f), new Vector3(1.5f, 0.4f), new Vector3(-1.5f, 0.4f)).loop = true;
        Add<LineDraw>(box);
        return Add<MainMenuButton>(button, "Action", action, "Scene", scene);
    }

    private static GameObject Prefabs()
    {
        var holder = Obj("Prefabs");
        // Everything added under this holder is inactive in the hierarchy, so it is kept hidden
        // and only serves as a template.
        holder.SetActive(false);
        return holder;
    }

    private static GameObject MainCamera(float x, float y)
    {
        // The camera sits at z -10, in front of the scene.
        var camera = Obj("Main Camera", null, x, y, -10);
        camera.AddComponent<Camera>();
        return camera;
    }

    private static TMP_Text Text(string name, Transform parent, string text, float x, float y)
    {
        var label = Obj(name, parent, x, y).AddComponent<TextMeshPro>();
        label.text = text;
        return label;
    }

    private static LineRenderer Square(GameObject owner, float half)
    {
        var line = Line(owner, new Vector3(-half, -half), new Vector3(half, -half), new Vector3(half, half), new Vector3(-half, half));
        line.loop = true;
        return line;
    }

    private static LineRenderer Line(GameObject owner, params Vector3[] points)
    {
        var line = owner.AddComponent<LineRenderer>();
        // Every outline uses a 0.05 width.
        line.startWidth = line.endWidth = 0.05f;
        line.positionCount = points.Length;
        line.SetPositions(points);
        return line;
    }

    /// <summary>
    /// The parent is set before the position, so x, y and z are local to the parent; a null parent
    /// leaves the object at the root.
    /// </summary>
    private static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        if (parent)
            go.transform.parent = parent;
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    /// <summary>
    /// An odd number of field entries makes fields[i + 1] throw IndexOutOfRangeException, and a
    /// name that is not a string throws InvalidCastException.
    /// </summary>
    private static T Add<T>(GameObject owner, params object[] fields) where T : Component
    {
        var component = owner.AddComponent<T>();
        for (var i = 0; i < fields.Length; i += 2)
            Set(component, (string)fields[i], fields[i + 1]);
        return component;
    }

    // Sets a serialized field by name, as Unity's scene loader does.
    private static void Set(object target, string name, object value)
    {
        // Walks from the runtime type up through its base classes so that private fields declared
        // on a base class are found; DeclaredOnly limits each lookup to one level, and the first
        // match wins.
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var field = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (field == null)
                continue;
            // An array whose runtime type is not the field's, such as an object[] or a base-typed
            // array, is copied into a new array of the field's element type; Array.Copy throws if
            // an element does not fit.
            if (value is Array array && field.FieldType.IsArray && !field.FieldType.IsInstanceOfType(value))
            {
                var typed = Array.CreateInstance(field.FieldType.GetElementType(), array.Length);
                Array.Copy(array, typed, array.Length);
                value = typed;
            }
            else if (value != null && !field.FieldType.IsInstanceOfType(value) && value is IConvertible)
                value = Convert.ChangeType(value, field.FieldType);
            field.SetValue(target, value);
            return;
        }
        // Thrown when no class in the chain declares the name, so a misspelled field stops the
        // scene build.
        throw new MissingFieldException(target.GetType().Name, name);
    }
}
