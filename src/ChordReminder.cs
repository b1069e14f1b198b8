using System;
using UnityEngine;
using Drasaren.WelEvaluator;

/// <summary>
/// The chord reminder of the gameplay screen (part of the chord notifier's UI, and a prefab the menu
/// prefabs link): it reminds the player of the chord diagram while a song is evaluated.
/// </summary>
public class ChordReminder : MonoBehaviour
{
	/// <summary>Raised when a chord diagram is shown (the lyrics stay hidden meanwhile).</summary>
	public static event Action<bool> OnChordDiagramActivated;

	private WelEvaluator evaluator;

	/// <summary>Called on every (re)start of a song: the evaluation the reminder follows.</summary>
	public void ListenToEvaluation(WelEvaluator evaluator)
	{
		this.evaluator = evaluator;
	}

	/// <summary>Called when the chord notifier closes: the evaluation is no longer followed.</summary>
	public void StopListeningToEvaluation()
	{
		evaluator = null;
	}
}
