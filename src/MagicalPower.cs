/*
 * Editor-created asset describing one magic power: its id, display name, help text and Count.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Magical Power", menuName = "Magical Power")]
public class MagicalPower : ScriptableObject
{
    public ArenaPlayer.MAGIC Id;

    public string Name = "";

    public string HelpText = "";

    public int Count = 1;
}
