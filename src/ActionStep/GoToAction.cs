/*
 * Sends the event named by the "name" parameter to the menu navigator through PrivarenMenuManager,
 * and Run ends in the same frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ActionStep;

namespace ActionStep
{
	/// <summary>
	/// GoTo action step.
	/// </summary>
	public class GoToAction: ActionStep
	{
		string eventName;
		public GoToAction(Dictionary<string, object> parameters): base(parameters)
		{
			eventName = ConversionHelper.Get<string>(parameters, "name");
		}

		/// <summary>
		/// Run action step.
		/// </summary>
		public override IEnumerator Run(object context)
		{
			Debug.Log("GoTo event: " + eventName);
			PrivarenMenuManager.SendMenuNavigatorFSMEvent(eventName);
			yield break;
		}
	}
}
