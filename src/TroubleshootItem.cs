/*
 * Rewrites a text and a label to fit singing when the current instrument is Voice. Whole words
 * about playing or guitar become singing or microphone.
 */
using System;

public class TroubleshootItem : UnityEngine.MonoBehaviour
{
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text text;

	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text label;

	private char[] delimiterChars = new char[1] { ' ' };

	private void OnEnable()
	{
		bool isVoice = ProfileManager.CurrentInstrument == Instrument.Voice;
		// For any other instrument, both texts are left untouched.
		if (!isVoice)
		{
			return;
		}
		if (text != null && text.text != null)
		{
			// Running this again on a later enable changes nothing more, because the replacement
			// words are not in the list.
			text.text = ReplaceWords(text.text);
		}
		if (label != null && label.text != null)
		{
			label.text = ReplaceWords(label.text);
		}
	}

	private string ReplaceWords(string words)
	{
		// Splitting on single spaces means only exact tokens match: "Playing your guitar" becomes
		// "Singing your microphone", but "guitar." or "Guitars" stay as they are.
		string[] splitWords = words.Split(delimiterChars);
		for (int i = 0; i < splitWords.Length; i++)
		{
			switch (splitWords[i])
			{
			case "Playing":
				splitWords[i] = "Singing";
				break;
			case "playing":
				splitWords[i] = "singing";
				break;
			case "Guitar":
				splitWords[i] = "Microphone";
				break;
			case "guitar":
				splitWords[i] = "microphone";
				break;
			}
		}
		return string.Join(" ", splitWords);
	}
}
