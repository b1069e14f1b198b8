using System;
using UnityEngine;


public static class MusicPieceDifficulty2D
{
	/// <summary>
	/// The not calculated yet estimate value.
	/// </summary>
	public static readonly float NotCalculatedDifficultyEstimate = -1;
	/// <summary>
	/// The maximum difficulty estimate value.
	/// </summary>
	public static readonly float MaximumDifficulty = 15;

	/// <summary>
	/// Does this difficulty have calculated estimate.
	/// </summary>
	public static bool HasEstimate( float difficulty )
	{
		// -1 marks not calculated. Any negative value counts as no estimate, while 0 is a valid
		// estimate.
		return difficulty >= 0;
	}

	/// <summary>
	/// Gets the float value of the difficulty between 0-1
	/// </summary>
	public static float FloatValue( float difficulty )
	{
		// For example 7.5 gives 0.5. Values above 15 give more than 1.
		return difficulty / MaximumDifficulty;
	}
	
	/// <summary>
	/// Gets the display value of difficulty.
	/// </summary>
	public static String ToDisplayString( float difficulty )
	{
		// The cast truncates toward zero, so 7.9 displays as "7".
		return ((int)difficulty).ToString();
	}
}
