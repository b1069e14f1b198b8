/*
 * Grows the object's scale from its starting value toward `targetScale` after each enable, and
 * snaps it back to the start on every re-enable.
 */
using UnityEngine;

public class BackgroundAnimator : MonoBehaviour {

	public Vector3 targetScale = new Vector3(1.4f, 1.4f, 1f);
	public float transitionSpeed = 1f;

	Vector3 initialScale;

	float transitionStatus = 0f;

	void Awake() {
		// `Awake` runs before the first `OnEnable`, so the reset below always has a captured
		// scale.
		initialScale = transform.localScale;
	}

	void OnEnable() {
		transitionStatus = 0f;
		if (transform.localScale != initialScale) {
			transform.localScale = initialScale;
		}
	}

	void Update() {
		if (transitionStatus < 1f) {

			transitionStatus += Time.smoothDeltaTime * transitionSpeed * 0.0001f;
			// This lerps from the current scale, not the initial one, so each frame closes a
			// growing fraction of the remaining gap.
			transform.localScale = Vector3.Lerp(transform.localScale, targetScale, transitionStatus);

		}
	}
}
