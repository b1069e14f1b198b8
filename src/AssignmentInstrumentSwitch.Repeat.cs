/*
 * Survives scene loads and, on each profile update, waits for the menu bar to exist and be active,
 * pauses one second, opens its assignment and then destroys itself.
 */
using System.Collections;
using UnityEngine;
using Zenject;

// Used to open new instrument when launching assignment for 
public class AssignmentInstrumentSwitch : MonoBehaviour
{
	public PedagogicalAssignment Assignment;

	public void Awake() {
		// Keeping the object across scene loads lets the profile-update subscription and the
		// coroutine outlive the scene that created it.
		DontDestroyOnLoad (this.gameObject);

		ProfileManager.OnProfileUpdated += OnProfileChange;
	}

	public void OnDestroy() {
		ProfileManager.OnProfileUpdated -= OnProfileChange;
	}

	public void OnProfileChange(UserProfile profile) {
		StartCoroutine (Link ());
	}


	public IEnumerator Link()
	{
		yield return new WaitUntil (() => MenuPage<MenuBar>.Instance != null && MenuPage<MenuBar>.Instance.gameObject.activeInHierarchy);
		yield return new WaitForSeconds (1f);
		AssignmentsManager.Instance.GoToAssignment(Assignment);
		Destroy (gameObject);
	}
}
