using UnityEngine;

/// <summary>
/// The chord reminder of the gameplay screen (part of the chord notifier's UI, and a prefab the menu
/// prefabs link): it reminds the player of the chord diagram while a song is evaluated. The kept
/// files call none of its members yet.
/// </summary>
public class ChordReminder : MonoBehaviour
{
}
