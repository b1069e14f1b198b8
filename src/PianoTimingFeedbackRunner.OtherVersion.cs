/*
 * Shows short timing labels from a fixed pool of four copies of a prototype, cycling through them
 * so each call reuses the next copy in turn and restarts its text, position and fade.
 */
using UnityEngine;

public class PianoTimingFeedbackRunner : MonoBehaviour {

	private const int PoolSize = 4;
	public GameObject textPrototype;
	private GameObject[] textsPool;
	private int nextTextId;

	// Use this for initialization
	void Awake () {
		PoolUtils.CreatePool (ref textsPool, textPrototype, PoolSize, true, true);
	}

	public void SetFontSize(int fontSize) {
		for (int i = 0; i < textsPool.Length; i++) {
			PianoTimingText timingText = (PianoTimingText) textsPool [i].GetComponent (typeof(PianoTimingText));
			timingText.SetFontSize(fontSize);
		}
	}

	public void ShowTimingText(string text, Vector3 position) {
		// With four slots, the fifth call takes slot 0 again, cutting short whatever that label
		// was still showing.
		GameObject textGameObject = textsPool [nextTextId];
		PianoTimingText timingText = (PianoTimingText) textGameObject.GetComponent (typeof(PianoTimingText));
		timingText.SetText (text);
		textGameObject.transform.localPosition = position;
		textGameObject.SetActive (true);
		timingText.RunFadeout ();

		UpdateNextTextId();
	}

	void UpdateNextTextId() {
		nextTextId++;
		if (nextTextId >= PoolSize) {
			nextTextId = 0;
		}
	}
}
