/*
 * Gives the left and right sides one input API that reads either real devices or stored simulated
 * values. When a side's LeftAI or RightAI flag is set, its getters read that side's dictionaries,
 * which SetAxis and SetButton write. Otherwise they take keys or an input name from
 * ChessInputMapping and query UnityEngine.Input. The dictionaries are created on first use, and a
 * missing label reads as 0 or false.
 */
using UnityEngine;
using System.Collections.Generic;

internal class ChessInput
{
    public enum Label
    {
        LEFT_X,
        LEFT_Y,
        RIGHT_X,
        RIGHT_Y,
        BUTTON_0,
        BUTTON_1,
    }

    static Dictionary<Label, float> AxesL;
    static Dictionary<Label, bool> ButtonsL;
    static Dictionary<Label, bool> ButtonUpsL;
    static Dictionary<Label, bool> ButtonDownsL;

    static Dictionary<Label, float> AxesR;
    static Dictionary<Label, bool> ButtonsR;
    static Dictionary<Label, bool> ButtonUpsR;
    static Dictionary<Label, bool> ButtonDownsR;

    /// <summary>
    /// These flags switch a side's getters to the stored values. The setters store values whatever
    /// the flags say.
    /// </summary>
    public static bool LeftAI, RightAI;

    public static void SetAxis(Label label, bool left, float value)
    {
        if (left)
            setFloat(ref AxesL, label, value);
        else
            setFloat(ref AxesR, label, value);
    }

    /// <summary>
    /// A press sets held and Down to true and Up to false. A release sets held and Down to false
    /// and Up to true, so a Down flag is readable only until the release.
    /// </summary>
    public static void SetButton(Label label, bool left, bool value)
    {
        if (left)
        {
            setBool(ref ButtonsL, label, value);
            setBool(ref ButtonDownsL, label, value);
            setBool(ref ButtonUpsL, label, !value);
        } else
        {
            setBool(ref ButtonsR, label, value);
            setBool(ref ButtonDownsR, label, value);
            setBool(ref ButtonUpsR, label, !value);
        }
    }

    /// <summary>
    /// For a human side, a two-key mapping acts as a digital axis: the first key gives -1 and the
    /// second +1, and the first wins if both are held. Otherwise the named Unity axis is returned.
    /// </summary>
    public static float GetAxis(Label label, bool left)
    {
        if (left && LeftAI)
            return getFloat(ref AxesL, label);
        else if(!left && RightAI)
            return getFloat(ref AxesR, label);
        KeyCode[] lookup = ChessInputMapping.LookUpKey(label, left);
        if (lookup.Length > 1)
        {
            if (UnityEngine.Input.GetKey(lookup[0])) return -1;
            if (UnityEngine.Input.GetKey(lookup[1])) return 1;
        }
        return UnityEngine.Input.GetAxis(ChessInputMapping.LookUp(label, left));
    }

    public static bool GetButton(Label label, bool left)
    {
        if (left && LeftAI)
            return getBool(ref ButtonsL, label);
        else if (!left && RightAI)
            return getBool(ref ButtonsR, label);
        KeyCode[] keyLookUp = ChessInputMapping.LookUpKey(label, left);
        // A held mapped key counts as pressed; otherwise the named Unity button decides.
        if (keyLookUp.Length > 0 && UnityEngine.Input.GetKey(keyLookUp[0])) return true;
        return UnityEngine.Input.GetButton(ChessInputMapping.LookUp(label, left));
    }

    public static bool GetButtonUp(Label label, bool left)
    {
        // For an AI side the Up flag is one-shot: it returns true once and is then cleared until
        // the next release.
        if (left && LeftAI)
        {
            if (getBool(ref ButtonUpsL, label))
            {
                setBool(ref ButtonUpsL, label, false);
                return true;
            } else
            {
                return false;
            }
        }
        else if (!left && RightAI)
        {
            if (getBool(ref ButtonUpsR, label))
            {
                setBool(ref ButtonUpsR, label, false);
                return true;
            } else
            {
                return false;
            }
            
        }
        KeyCode[] keyLookUp = ChessInputMapping.LookUpKey(label, left);
        if (keyLookUp.Length > 0 && UnityEngine.Input.GetKeyUp(keyLookUp[0])) return true;
        return UnityEngine.Input.GetButtonUp(ChessInputMapping.LookUp(label, left));
    }

    public static bool GetButtonDown(Label label, bool left)
    {
        // The same one-shot rule applies to the Down flag that a press raises.
        if (left && LeftAI)
        {
            if (getBool(ref ButtonDownsL, label))
            {
                setBool(ref ButtonDownsL, label, false);
                return true;
            } else
            {
                return false;
            }
        }
        else if (!left && RightAI)
        {
            if (getBool(ref ButtonDownsR, label))
            {
                setBool(ref ButtonDownsR, label, false);
                return true;
            } else
            {
                return false;
            }
        }
        KeyCode[] keyLookUp = ChessInputMapping.LookUpKey(label, left);
        if (keyLookUp.Length > 0 && UnityEngine.Input.GetKeyDown(keyLookUp[0])) return true;
        return UnityEngine.Input.GetButtonDown(ChessInputMapping.LookUp(label, left));
    }

    /// <summary>
    /// These helpers take the dictionary by ref so a null static field is replaced with a new
    /// dictionary. A missing key is inserted with the default value, so reads never throw.
    /// </summary>
    private static float getFloat(ref Dictionary<Label, float> dict, Label key)
    {
        if (dict == null) dict = new Dictionary<Label, float>();
        if (!dict.ContainsKey(key)) dict[key] = 0;
        return dict[key];
    }

    private static void setFloat(ref Dictionary<Label, float> dict, Label key, float value)
    {
        if (dict == null) dict = new Dictionary<Label, float>();
        if (!dict.ContainsKey(key)) dict[key] = 0;
        dict[key] = value;
    }

    private static bool getBool(ref Dictionary<Label, bool> dict, Label key)
    {
        if (dict == null) dict = new Dictionary<Label, bool>();
        if (!dict.ContainsKey(key)) dict[key] = false;
        return dict[key];
    }

    private static void setBool(ref Dictionary<Label, bool> dict, Label key, bool value)
    {
        if (dict == null) dict = new Dictionary<Label, bool>();
        if (!dict.ContainsKey(key)) dict[key] = false;
        dict[key] = value;
    }
}
