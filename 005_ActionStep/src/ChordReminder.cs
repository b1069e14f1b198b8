using UnityEngine;

/// <summary>
/// The chord reminder of the gameplay screen (part of the chord notifier's UI, and a prefab the menu
/// prefabs link): it reminds the player of the chord diagram while a song is evaluated.
/// </summary>
public class ChordReminder : MonoBehaviour
{
	/// <summary>Called when the chord notifier closes. Nothing listens to an evaluation here yet, so
	/// there is nothing to stop.</summary>
	public void StopListeningToEvaluation()
	{
	}
}
