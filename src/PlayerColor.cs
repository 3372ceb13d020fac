/*
 * Holds the two players' hues as shared static state and derives every player colour from them.
 * The right hue is kept half a turn from the left, so the two colours sit on opposite sides of the
 * colour wheel. In the Paper setting saturation drops to 0 and the colours become grey.
 */
using UnityEngine;

public class PlayerColor
{
    private static float leftHue;
    private static float rightHue = 0.5f;

    public static void PickColor()
    {
        leftHue = Random.value;
        if (leftHue < 0.5)
            rightHue = leftHue + 0.5f;
        else
            rightHue = leftHue - 0.5f;
    }

    public static void CycleColor(float step = 0.1f)
    {
        // Wraps past 1 by subtracting 1 and then re-pairs the right hue; for example, 0.95 plus a
        // step of 0.1 gives 0.05, and the right hue becomes 0.55.
        leftHue += step;
        if (leftHue > 1)
            leftHue -= 1;
        if (leftHue < 0.5)
            rightHue = leftHue + 0.5f;
        else
            rightHue = leftHue - 0.5f;
    }

    public static Color Player1 => Color.HSVToRGB(leftHue, GameSettings.Paper ? 0 : 1, GameSettings.Paper ? 0.5f : 0.85f);

    public static Color Player1Projectile => Color.HSVToRGB(leftHue, GameSettings.Paper ? 0 : 0.7f, GameSettings.Paper ? 0.5f : 0.9f);

    public static Color Player1Sprite => Color.HSVToRGB(leftHue, GameSettings.Paper ? 0 : 0.5f, GameSettings.Paper ? 0.5f : 1);

    public static Color Player2 => Color.HSVToRGB(rightHue, GameSettings.Paper ? 0 : 1, 0.85f);

    public static Color Player2Projectile => Color.HSVToRGB(rightHue, GameSettings.Paper ? 0 : 0.7f, 0.9f);

    public static Color Player2Sprite => Color.HSVToRGB(rightHue, GameSettings.Paper ? 0 : 0.5f, 1);
}
