using System;

/// <summary>
/// For voice, rewrites fixed wording in place each time it is enabled; other instruments keep the
/// text as authored.
/// </summary>
public class TroubleshootItem : UnityEngine.MonoBehaviour
{
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text text;

	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text label;

	private char[] delimiterChars = new char[1] { ' ' };

	private void OnEnable()
	{
		bool flag = ProfileManager.CurrentInstrument == Instrument.Voice;
		if (!flag)
		{
			return;
		}
		if (text != null && text.text != null)
		{
			text.text = ReplaceWords(text.text);
		}
		if (label != null && label.text != null)
		{
			label.text = ReplaceWords(label.text);
		}
	}

	/// <summary>
	/// Only whole space-separated words that match exactly are swapped, e.g. "guitar." or "Guitars"
	/// stay as they are. Splitting and joining on single spaces keeps the spacing.
	/// </summary>
	private string ReplaceWords(string words)
	{
		string[] array = words.Split(delimiterChars);
		for (int i = 0; i < array.Length; i++)
		{
			switch (array[i])
			{
			case "Playing":
				array[i] = "Singing";
				break;
			case "playing":
				array[i] = "singing";
				break;
			case "Guitar":
				array[i] = "Microphone";
				break;
			case "guitar":
				array[i] = "microphone";
				break;
			}
		}
		return string.Join(" ", array);
	}
}
