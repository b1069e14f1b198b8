using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ActionStep
{
	public class SetActiveAction : ActionStep
	{
	    string objectName;
		bool aActive;
	    
	    public SetActiveAction (Dictionary<string, object> actionStepDefinition) : base(actionStepDefinition)
	    {
			objectName = ConversionHelper.Get<string>(actionStepDefinition, "name", false, null);
			aActive = ConversionHelper.Get<string>(actionStepDefinition, "state", false, null) == "true";
	    }

		/// <summary>
		/// Path segments are matched from the leaf upward, and the first match wins. Matching stops
		/// once all segments are used, so "B/C" also matches Root/A/B/C.
		/// </summary>
		public override IEnumerator Run (object context)
		{
			if (aActive)
			{
				Debug.Log( "Enabling object: " + objectName);
			}
			else
			{
				Debug.Log( "Disabling object: " + objectName);
			}
			
			GameObject root = GameObject.Find("/Root");
			// Passing true includes inactive children, so disabled objects can be found and
			// enabled again. GameObject.Find would skip them.
			Transform[] temp = root.GetComponentsInChildren<Transform>(true);

			string[] parsedName = objectName.Split('/');

			GameObject foundTransform = null;
			Transform parentTransform = null;

			foreach (Transform t in temp)
			{
				int i = parsedName.Length - 1;

				if (parsedName[i] == t.gameObject.name)
				{
					foundTransform = t.gameObject;
					parentTransform = t.parent;

					// check if entire path is correct
					i--;

					// as long as we didn't get out of bounds of our path and we have a parentTransform to check
                    while ((i >= 0) && (parentTransform != null))
					{
						// check if path-components match
						if (parsedName[i] == parentTransform.gameObject.name)
						{
							// get next to be checked for in next round
							i--;

							// get new parent
							parentTransform = parentTransform.parent;
						}
						else
						{
							// it didn't match so we're either not yet done, but have run out ouf Transforms
							// or we have the wrong path, so exit this loop and try again with the next Transform

							// this reset is currently needed because we'll continue the loop over all
							// transforms with the next engine Transform
							parentTransform = null;
							foundTransform = null;
	                        }
	                    }

                    // i >= 0 means some segments were left unmatched, either after a name mismatch
                    // or because the hierarchy ran out first.
                    if (i >= 0)
					{
						// the path didn't match, try again with the next Transform
						foundTransform = null;
					}
					else
					{
						// we found it!
						// exit loop!
					    break;
					}
				}
			}
			

			// If no path matches, nothing changes and no warning is logged.
			if (foundTransform != null)
			{
				foundTransform.SetActive(aActive);
			}

			yield break;
		}

	}

}
