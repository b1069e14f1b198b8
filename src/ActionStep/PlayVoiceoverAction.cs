/*
 * Reads a voiceover name from the step definition and, when run, starts that voiceover through
 * VoiceOverPlayer, finishing in the same frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ActionStep
{
	public class PlayVoiceoverAction : ActionStep
	{
		string voiceoverName;

		/// <summary>
		/// Read-only; the name is set once in the constructor and Run never changes it.
		/// </summary>
		public string Name
		{
			get
			{
				return voiceoverName;
			}
		}
	
	    public PlayVoiceoverAction (Dictionary<string, object> actionStepDefinition) : base(actionStepDefinition)
	    {
	    	voiceoverName = ConversionHelper.Get<string>(actionStepDefinition, "name", false, null);
	    }

		public override IEnumerator Run (object context)
		{
			Debug.Log("Play voiceover: " + voiceoverName);
			// Returns at once; the step doesn't wait for the voiceover to finish.
			VoiceOverPlayer.Play(voiceoverName);
			yield break;
		}
	}

}
