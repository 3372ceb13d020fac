/*
 * Holds input bindings for a left and a right side, each with one table from ChessInput.Label to a
 * device string and one from label to keyboard keys. All four tables are static and start null.
 * Every accessor goes through private helpers that create the dictionary on first use through ref,
 * so lookups made before any mapping return empty results instead of throwing. LoadDefault fills
 * all four tables, the Reset methods restore only the string tables, and Map and MapKey overwrite
 * single entries.
 */
using System.Collections.Generic;
using UnityEngine;

/**
 * Stores remappings
 */
class ChessInputMapping
{
    /// <summary>
    /// Left-side device strings such as "PAD 0 AXIS 0"; the field stays null until a helper first
    /// touches it.
    /// </summary>
    static Dictionary<ChessInput.Label, string> Left;
    /// <summary>
    /// Left-side key lists; in the defaults, axis labels hold two keys and button labels hold one.
    /// </summary>
    static Dictionary<ChessInput.Label, KeyCode[]> LeftKeys;

    static Dictionary<ChessInput.Label, string> Right;
    static Dictionary<ChessInput.Label, KeyCode[]> RightKeys;

    /// <summary>
    /// Adds the entry for label on the chosen side, or replaces it; a later call for the same label
    /// overwrites an earlier one.
    /// </summary>
    public static void Map(ChessInput.Label label, string value, bool left)
    {
        if (left)
            setMap(ref Left, label, value);
        else
            setMap(ref Right, label, value);
    }

    public static void MapKey(ChessInput.Label label, KeyCode[] value, bool left)
    {
        if (left)
            setMapKey(ref LeftKeys, label, value);
        else
            setMapKey(ref RightKeys, label, value);
    }

    public static string LookUp(ChessInput.Label label, bool left)
    {
        return left ? getMap(ref Left, label) : getMap(ref Right, label);
    }

    /// <summary>
    /// Drops the first six characters, so the default "PAD 0 AXIS 3" prints as "AXIS 3" and "PAD 1
    /// BUTTON 1" as "BUTTON 1". The label must map to a string of at least six characters: an
    /// unmapped label yields string.Empty, and Substring(6) then throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static string LookUpPrint(ChessInput.Label label, bool left)
    {
        return left ? getMap(ref Left, label).Substring( 6 ) : getMap(ref Right, label).Substring( 6 );
    }

    /// <summary>
    /// Returns the array instance stored in the dictionary, or a new empty array when the label has
    /// no keys; after LoadDefault, RIGHT_X and RIGHT_Y have no keys on either side.
    /// </summary>
    public static KeyCode[] LookUpKey(ChessInput.Label label, bool left)
    {
        return left ? getMapKey(ref LeftKeys, label) : getMapKey(ref RightKeys, label);
    }

    /// <summary>
    /// Takes the field by ref so that creating the dictionary here assigns the static field itself,
    /// not a local copy.
    /// </summary>
    private static void setMap(ref Dictionary<ChessInput.Label, string> dict, ChessInput.Label key, string value)
    {
        if (dict == null)
            dict = new Dictionary<ChessInput.Label, string>();
        dict[key] = value;
    }

    private static string getMap(ref Dictionary<ChessInput.Label, string> dict, ChessInput.Label key)
    {
        if (dict == null)
            dict = new Dictionary<ChessInput.Label, string>();
        // A missing label gives string.Empty; GameSettings.save writes that value as is, and load
        // skips empty strings, so an unmapped label falls back to its default on the next run.
        return (dict.ContainsKey(key)) ? dict[key] : string.Empty;
    }

    private static void setMapKey(ref Dictionary<ChessInput.Label, KeyCode[]> dict, ChessInput.Label key, KeyCode[] value)
    {
        if (dict == null)
            dict = new Dictionary<ChessInput.Label, KeyCode[]>();
        dict[key] = value;
    }

    private static KeyCode[] getMapKey(ref Dictionary<ChessInput.Label, KeyCode[]> dict, ChessInput.Label key)
    {
        if (dict == null)
            dict = new Dictionary<ChessInput.Label, KeyCode[]>();
        return (dict.ContainsKey(key)) ? dict[key] : new KeyCode[0];
    }

    /// <summary>
    /// Overwrites the entries for these labels and leaves any other labels in place.
    /// </summary>
    public static void LoadDefault()
    {
        //left
        setMap(ref Left, ChessInput.Label.LEFT_X, "PAD 0 AXIS 0");
        setMap(ref Left, ChessInput.Label.LEFT_Y, "PAD 0 AXIS 1");
        setMap(ref Left, ChessInput.Label.RIGHT_X, "PAD 0 AXIS 3");
        setMap(ref Left, ChessInput.Label.RIGHT_Y, "PAD 0 AXIS 4");
        setMap(ref Left, ChessInput.Label.BUTTON_0, "PAD 0 BUTTON 0");
        setMap(ref Left, ChessInput.Label.BUTTON_1, "PAD 0 BUTTON 1");

        //right
        setMap(ref Right, ChessInput.Label.LEFT_X, "PAD 1 AXIS 0");
        setMap(ref Right, ChessInput.Label.LEFT_Y, "PAD 1 AXIS 1");
        setMap(ref Right, ChessInput.Label.RIGHT_X, "PAD 1 AXIS 3");
        setMap(ref Right, ChessInput.Label.RIGHT_Y, "PAD 1 AXIS 4");
        setMap(ref Right, ChessInput.Label.BUTTON_0, "PAD 1 BUTTON 0");
        setMap(ref Right, ChessInput.Label.BUTTON_1, "PAD 1 BUTTON 1");

        //left
        setMapKey(ref LeftKeys, ChessInput.Label.LEFT_X, new KeyCode[]{KeyCode.A, KeyCode.D});
        setMapKey(ref LeftKeys, ChessInput.Label.LEFT_Y, new KeyCode[]{KeyCode.W, KeyCode.S});
        setMapKey(ref LeftKeys, ChessInput.Label.BUTTON_0, new KeyCode[]{KeyCode.LeftControl});
        setMapKey(ref LeftKeys, ChessInput.Label.BUTTON_1, new KeyCode[]{KeyCode.LeftShift});

        //right
        setMapKey(ref RightKeys, ChessInput.Label.LEFT_X, new KeyCode[]{KeyCode.LeftArrow, KeyCode.RightArrow});
        setMapKey(ref RightKeys, ChessInput.Label.LEFT_Y, new KeyCode[]{KeyCode.UpArrow, KeyCode.DownArrow});
        setMapKey(ref RightKeys, ChessInput.Label.BUTTON_0, new KeyCode[]{KeyCode.RightControl});
        setMapKey(ref RightKeys, ChessInput.Label.BUTTON_1, new KeyCode[]{KeyCode.RightShift});
    }

    /// <summary>
    /// Restores only the left string bindings; LeftKeys is not touched.
    /// </summary>
    public static void ResetLeft()
    {
        //left
        setMap(ref Left, ChessInput.Label.LEFT_X, "PAD 0 AXIS 0");
        setMap(ref Left, ChessInput.Label.LEFT_Y, "PAD 0 AXIS 1");
        setMap(ref Left, ChessInput.Label.RIGHT_X, "PAD 0 AXIS 3");
        setMap(ref Left, ChessInput.Label.RIGHT_Y, "PAD 0 AXIS 4");
        setMap(ref Left, ChessInput.Label.BUTTON_0, "PAD 0 BUTTON 0");
        setMap(ref Left, ChessInput.Label.BUTTON_1, "PAD 0 BUTTON 1");
    }

    public static void ResetRight()
    {
        //right
        setMap(ref Right, ChessInput.Label.LEFT_X, "PAD 1 AXIS 0");
        setMap(ref Right, ChessInput.Label.LEFT_Y, "PAD 1 AXIS 1");
        setMap(ref Right, ChessInput.Label.RIGHT_X, "PAD 1 AXIS 3");
        setMap(ref Right, ChessInput.Label.RIGHT_Y, "PAD 1 AXIS 4");
        setMap(ref Right, ChessInput.Label.BUTTON_0, "PAD 1 BUTTON 0");
        setMap(ref Right, ChessInput.Label.BUTTON_1, "PAD 1 BUTTON 1");
    }
}
