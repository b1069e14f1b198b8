/*
 * Plays a menu sound chosen by an integer from the definition, cast straight to the
 * MenuSounds.Sound enum, and finishes without waiting a frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ActionStep
{
    public class PlaySoundAction : ActionStep
    {
	    int soundEnum;

	    public PlaySoundAction (Dictionary<string, object> actionStepDefinition) : base(actionStepDefinition)
	    {
	        soundEnum = ConversionHelper.Get<int>(actionStepDefinition, "sound", false, 0);
	    }

	    public override IEnumerator Run (object context)
    	{
			Debug.Log( "Play sound: " + soundEnum);
            MenuSounds.Play((MenuSounds.Sound)soundEnum, 1f, false);
            yield break;
	    }
	}

}
