/*
 * Plays a menu sound chosen by the integer "sound" parameter, which is cast to the
 * MenuSounds.Sound enum and passed to MenuSounds.Play with 1f and false. Run ends in the same
 * frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ActionStep;

namespace ActionStep
{
	/// <summary>
	/// PlaySound action step.
	/// </summary>
	public class PlayMenuSoundAction: ActionStep
	{
		int sound;

		public PlayMenuSoundAction(Dictionary<string, object> parameters): base(parameters)
		{
			sound = ConversionHelper.Get<int>(parameters, "sound");
		}
		
		/// <summary>
		/// Run action step.
		/// </summary>
		public override IEnumerator Run(object context)
		{
			Debug.Log("Play sound: " + sound);
			
			MenuSounds.Play((MenuSounds.Sound) sound, 1f, false);
			yield break;
		}
	}
}
