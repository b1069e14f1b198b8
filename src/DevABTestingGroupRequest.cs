/*
 * Stores the group as the developer-mode signup group request, only when the toggle is on.
 */
using UnityEngine;
using UnityEngine.UI;

public class DevABTestingGroupRequest : MonoBehaviour {
	public Toggle toggle;

	public string group;

	public void Request() {
		if (toggle.isOn) {
			ProfileManager.DeveloperModeRequestForSignupGroup = group;
		}
	}
}
