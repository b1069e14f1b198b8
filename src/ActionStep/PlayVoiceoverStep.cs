/*
 * Plays the voiceover named by the "name" parameter through VoiceOverPlayer.Play, and Run ends in
 * the same frame. The name is kept in a public property that only the constructor sets.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ActionStep;

namespace ActionStep
{
	/// <summary>
	/// PlayVoiceover action step.
	/// </summary>
	public class PlayVoiceoverStep: ActionStep
	{
		public PlayVoiceoverStep(Dictionary<string, object> parameters): base(parameters)
		{
			Name = ConversionHelper.Get<string>(parameters, "name");
		}
		
		public string Name
		{
			get;
			private set;
		}

		/// <summary>
		/// Run action step.
		/// </summary>
		public override IEnumerator Run(object context)
		{
			Debug.Log("Play voiceover: " + Name);
			VoiceOverPlayer.Play(Name);
			yield break;
		}
	}
}
