/*
 * Keeps the game's toggles as static fields with built-in defaults, lets callers read and write
 * them by enum, and saves them with the input bindings as JSON in rad.cfg under
 * Application.persistentDataPath. Set and a successful load raise onChanged so listeners such as
 * the jitter components can react. load runs at most once per process: it installs the default
 * bindings from ChessInputMapping first, then lays whatever the file holds over them. save copies
 * the current toggles and string bindings into SaveData and overwrites the file; the key-array
 * bindings are not saved.
 */
using System.IO;
using UnityEngine;

public class GameSettings //this class controls a save data files
{
    public delegate void ChangedHandler();
    /// <summary>
    /// Raised with no arguments after every Set call, even when the value did not change, and after
    /// load reads a file; listeners read back the static fields they need.
    /// </summary>
    public static event ChangedHandler onChanged;

    //default
    public static bool Magic = true;
    public static bool Demo = true;
    public static bool Reticle = false;
    public static bool Jitter = true;
    /// <summary>
    /// Amplitude and frequency feed the cosine in the jitter components. They are not in the
    /// Setting enum, so Check and Set cannot reach them, and they are not saved.
    /// </summary>
    public static float JitterAmp = 0.0026f;
    public static float JitterFreq = 1000;
    public static bool Floater = true;
    public static bool Rainbows = true;
    public static bool Bloom = true;
    public static bool Paper = false;
    public static bool AIBattles = false;
    public static bool ThreeSixtyControls = false;
    public static bool Allow0 = false;

    public enum Setting
    {
        Magic,
        Demo,
        Reticle,
        Jitter,
        Floater,
        Rainbows,
        Bloom,
        Paper,
        AIBattles,
        ThreeSixtyControls,
        Allow0
    }

    public static bool Check(Setting s)
    {
        switch (s)
        {
            case Setting.Magic: return Magic;
            case Setting.Demo: return Demo;
            case Setting.Reticle: return Reticle;
            case Setting.Jitter: return Jitter;
            case Setting.Floater: return Floater;
            case Setting.Rainbows: return Rainbows;
            case Setting.Bloom: return Bloom;
            case Setting.Paper: return Paper;
            case Setting.AIBattles: return AIBattles;
            case Setting.ThreeSixtyControls: return ThreeSixtyControls;
            case Setting.Allow0: return Allow0;
        }
        // Reached only for values outside the enum, such as a cast integer; those read as false.
        return false;
    }

    public static void Set( Setting s, bool value )
    {
        switch (s)
        {
            case Setting.Magic: Magic = value; break;
            case Setting.Demo: Demo = value; break;
            case Setting.Reticle: Reticle = value; break;
            case Setting.Jitter: Jitter = value; break;
            case Setting.Floater: Floater = value; break;
            case Setting.Rainbows: Rainbows = value; break;
            case Setting.Bloom: Bloom = value; break;
            case Setting.Paper: Paper = value; break;
            case Setting.AIBattles: AIBattles = value; break;
            case Setting.ThreeSixtyControls: ThreeSixtyControls = value; break;
            case Setting.Allow0: Allow0 = value; break;
        }
        if (onChanged != null)
            onChanged();
    }

    public static void save()
	{
		SaveData save = new SaveData();

		save.Magic = Magic;
		save.Reticle = Reticle;
		save.Jitter = Jitter;
		save.Floater = Floater;
		save.Rainbows = Rainbows;
		save.Bloom = Bloom;
		save.Paper = Paper;
		save.ThreeSixtyControls = ThreeSixtyControls;
		save.Allow0 = Allow0;

		// An unmapped label comes back as string.Empty and is written that way; load treats an
		// empty string as absent.
		save.Map_LEFT_X_L = ChessInputMapping.LookUp( ChessInput.Label.LEFT_X, true );
		save.Map_LEFT_Y_L = ChessInputMapping.LookUp( ChessInput.Label.LEFT_Y, true );
		save.Map_RIGHT_X_L = ChessInputMapping.LookUp( ChessInput.Label.RIGHT_X, true);
		save.Map_RIGHT_Y_L = ChessInputMapping.LookUp( ChessInput.Label.RIGHT_Y, true);
		save.Map_BUTTON_0_L = ChessInputMapping.LookUp( ChessInput.Label.BUTTON_0, true);
		save.Map_BUTTON_1_L = ChessInputMapping.LookUp( ChessInput.Label.BUTTON_1, true);

		save.Map_LEFT_X_R = ChessInputMapping.LookUp( ChessInput.Label.LEFT_X, false);
		save.Map_LEFT_Y_R = ChessInputMapping.LookUp( ChessInput.Label.LEFT_Y, false);
		save.Map_RIGHT_X_R = ChessInputMapping.LookUp( ChessInput.Label.RIGHT_X, false);
		save.Map_RIGHT_Y_R = ChessInputMapping.LookUp( ChessInput.Label.RIGHT_Y, false);
		save.Map_BUTTON_0_R = ChessInputMapping.LookUp( ChessInput.Label.BUTTON_0, false);
		save.Map_BUTTON_1_R = ChessInputMapping.LookUp( ChessInput.Label.BUTTON_1, false);

		string path = Application.persistentDataPath;
		// File.WriteAllText replaces any existing file, and IO exceptions are not caught here.
		File.WriteAllText(path + Path.DirectorySeparatorChar + "rad.cfg", JsonUtility.ToJson(save));
	}

	/// <summary>
	/// Static guard: a second call in the same process returns at once, so changes made through Set
	/// after the first load are not overwritten by the file.
	/// </summary>
	private static bool loaded = false;
	public static void load()
    {
		if ( loaded )
			return;
		loaded = true;

        // Defaults go in before the file is read, so every label stays mapped when the file is
        // missing, fails to parse or holds an empty binding.
        ChessInputMapping.LoadDefault();

		string path = Application.persistentDataPath + Path.DirectorySeparatorChar + "rad.cfg";
        if (File.Exists(path))
        {
            SaveData save;
            try
            {
                // JsonUtility throws ArgumentException on malformed JSON, which becomes null here.
                // Fields absent from the JSON keep SaveData's defaults, false or null. On null the
                // defaults stay and onChanged is not raised.
                save = JsonUtility.FromJson<SaveData>(File.ReadAllText(path));
            }
            catch (System.ArgumentException)
            {
                save = null;
            }
            if (save == null)
                return;

            Magic = save.Magic;
            Reticle = save.Reticle;
            Jitter = save.Jitter;
            Floater = save.Floater;
            Rainbows = save.Rainbows;
            Bloom = save.Bloom;
            Paper = save.Paper;
            ThreeSixtyControls = save.ThreeSixtyControls;
            Allow0 = save.Allow0;

            // Null or empty strings are skipped so the LoadDefault value stays; for example, an
            // empty Map_LEFT_X_L keeps "PAD 0 AXIS 0".
            if (save.Map_LEFT_X_L != null && save.Map_LEFT_X_L.Length > 0)
                ChessInputMapping.Map( ChessInput.Label.LEFT_X, save.Map_LEFT_X_L, true );
            if (save.Map_LEFT_Y_L != null && save.Map_LEFT_Y_L.Length > 0)
                ChessInputMapping.Map( ChessInput.Label.LEFT_Y, save.Map_LEFT_Y_L, true );
            if (save.Map_RIGHT_X_L != null && save.Map_RIGHT_X_L.Length > 0)
                ChessInputMapping.Map( ChessInput.Label.RIGHT_X, save.Map_RIGHT_X_L, true );
            if (save.Map_RIGHT_Y_L != null && save.Map_RIGHT_Y_L.Length > 0)
                ChessInputMapping.Map( ChessInput.Label.RIGHT_Y, save.Map_RIGHT_Y_L, true );
            if (save.Map_BUTTON_0_L != null && save.Map_BUTTON_0_L.Length > 0)
                ChessInputMapping.Map( ChessInput.Label.BUTTON_0, save.Map_BUTTON_0_L, true );
            if (save.Map_BUTTON_1_L != null && save.Map_BUTTON_1_L.Length > 0)
                ChessInputMapping.Map( ChessInput.Label.BUTTON_1, save.Map_BUTTON_1_L, true );

            if (save.Map_LEFT_X_R != null && save.Map_LEFT_X_R.Length > 0)
                ChessInputMapping.Map( ChessInput.Label.LEFT_X, save.Map_LEFT_X_R, false );
            if (save.Map_LEFT_Y_R != null && save.Map_LEFT_Y_R.Length > 0)
                ChessInputMapping.Map( ChessInput.Label.LEFT_Y, save.Map_LEFT_Y_R, false );
            if (save.Map_RIGHT_X_R != null && save.Map_RIGHT_X_R.Length > 0)
                ChessInputMapping.Map( ChessInput.Label.RIGHT_X, save.Map_RIGHT_X_R, false );
            if (save.Map_RIGHT_Y_R != null && save.Map_RIGHT_Y_R.Length > 0)
                ChessInputMapping.Map( ChessInput.Label.RIGHT_Y, save.Map_RIGHT_Y_R, false );
            if (save.Map_BUTTON_0_R != null && save.Map_BUTTON_0_R.Length > 0)
                ChessInputMapping.Map( ChessInput.Label.BUTTON_0, save.Map_BUTTON_0_R, false );
            if (save.Map_BUTTON_1_R != null && save.Map_BUTTON_1_R.Length > 0)
                ChessInputMapping.Map( ChessInput.Label.BUTTON_1, save.Map_BUTTON_1_R, false );

            // Raised only on this path; listeners are not told when the file is missing or cannot
            // be parsed.
            if (onChanged != null)
                onChanged();
        }
    }

    /// <summary>
    /// Holds the saved state for JsonUtility, which serializes the public fields of [Serializable]
    /// classes.
    /// </summary>
    [System.Serializable]
    public class SaveData
    {
        public bool Magic;
        public bool Demo;
        public bool Reticle;
        public bool Jitter;
        public bool Floater;
        public bool Rainbows;
        public bool Bloom;
        public bool Paper;
        public bool ThreeSixtyControls;
        public bool Allow0;

        //left keys
        public string Map_LEFT_X_L;
        public string Map_LEFT_Y_L;
        public string Map_RIGHT_X_L;
        public string Map_RIGHT_Y_L;
        public string Map_BUTTON_0_L;
        public string Map_BUTTON_1_L;

        //right keys
        public string Map_LEFT_X_R;
        public string Map_LEFT_Y_R;
        public string Map_RIGHT_X_R;
        public string Map_RIGHT_Y_R;
        public string Map_BUTTON_0_R;
        public string Map_BUTTON_1_R;
    }
}
