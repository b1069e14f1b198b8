/*
 * Builds the heading of a troubleshooting page from the current instrument and its input type, and
 * rebuilds the page whenever the type chosen in troubleshootCommon changes. Subclasses extend
 * Populate for their own content and rely on it setting InstrumentString first.
 */
using UnityEngine;
using UnityEngine.UI;
using Utilities;

public class TroubleshootSolveMenuPage : MonoBehaviour


{
    [SerializeField] public Text LabelText;
    public TroubleshootCommon troubleshootCommon;

    protected InstrumentUtilities.InstrumentType2 InstrumentType { get; private set; }

    protected Instrument Instrument { get; private set; }
    protected string InstrumentString { get; private set; }
    protected bool IsVoice { get; private set; }

    Color gold;

    /// <summary>
    /// Instrument and voice flag are read once at start; a later instrument change is not picked up
    /// by this page. The page is built here for the current selection, the default one included.
    /// </summary>
    void Start()
    {
        Instrument = GlobalModelHolder.Instance.LegacyCurrentInstrument;
        IsVoice = Instrument == Instrument.Voice;
        gold = ColorsPalette.Current.Gold;
        InstrumentType = troubleshootCommon.InstrumentType;
        Populate();
    }

    /// <summary>
    /// Polls troubleshootCommon each frame; Populate runs only when the type actually changes.
    /// </summary>
    void Update()
    {
        if (InstrumentType == troubleshootCommon.InstrumentType) return;
        InstrumentType = troubleshootCommon.InstrumentType;

        Populate();
    }

    protected virtual void Populate()
    {
        // Index 5 gets the gold color and index 6 white, so only the type name is highlighted.
        // Example for acoustic guitar: "When playing with an " + "Acoustic" + " " + "guitar" + "
        // you could be encountering these issues", with a line break after "could".
        var text = "<color=#{6}>{0}</color><color=#{5}>{1}</color><color=#{6}>{2}</color><color=#{6}>{3}</color><color=#{6}>{4}</color>";

		string instrumentTypeString = string.Empty;

		string textPart1 = string.Empty;

		string textPart3 = string.Empty;

		if (IsVoice)
		{
			instrumentTypeString = InstrumentType == InstrumentUtilities.InstrumentType2.Acoustic ? "Internal microphone" : "External microphone / headset";
			InstrumentString = string.Empty;
			textPart1 = "When singing into an ";

			textPart3 = "\nyou could be encountering these issues.";
		}

		else {
			instrumentTypeString = InstrumentType.ToString();
			// Reads the global instrument again rather than the value cached in Start, lowercased,
			// e.g. "guitar".
			InstrumentString = GlobalModelHolder.Instance.LegacyCurrentInstrument.ToString ().ToLower ();
			textPart1 = "When playing with an ";

			textPart3 = " you could\nbe encountering these issues.";
		}

        LabelText.text = string.Format(text,
            textPart1,
            instrumentTypeString,
            " ",
            InstrumentString,
            textPart3, gold.ToOXML(), Color.white.ToOXML());
    }
}
