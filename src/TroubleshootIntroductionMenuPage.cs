/// <summary>
/// Fills in the troubleshoot introduction page's top and bottom labels once, when the page starts,
/// picking wording from the current instrument and the menu type held by troubleshootCommon.
/// </summary>
public class TroubleshootIntroductionMenuPage : UnityEngine.MonoBehaviour
{
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text topLabel;

	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text bottomLabel;

	[UnityEngine.SerializeField]
	private TroubleshootCommon troubleshootCommon;

	private const string TopLabelVoice = "Privaren is having trouble hearing you sing.";

	private const string TopLabelNonVoice = "Privaren is having trouble hearing you play.";

	private const string BottomLabelVoice = "Let's fix it together, so you can enjoy\nsinging without issues.";

	private const string BottomLabelNonVoice = "Let's fix it together, so you can enjoy\nplaying without issues.";

	private const string ClippingString = "Privaren has detected way too loud input.";

	/// <summary>
	/// The clipping menu means too-loud input, so the top label shows the clipping message for any
	/// instrument; otherwise it depends on voice.
	/// </summary>
	private void Start()
	{
		bool flag = LegacyProfile.LegacyCurrentInstrument == Instrument.Voice;
		// True for every menu type except InputTroubleshoot, so any other type gets the
		// too-loud-input message on the top label.
		bool flag2 = troubleshootCommon.MenuType != TroubleshootMenuType.InputTroubleshoot;
		// A missing label, or one whose text is null, is left untouched.
		if (topLabel != null && topLabel.text != null)
		{
			topLabel.text = ((!flag2) ? ((!flag) ? TopLabelNonVoice : TopLabelVoice) : ClippingString);
		}
		if (bottomLabel != null && bottomLabel.text != null)
		{
			// The bottom label ignores the menu type and only switches between singing and playing
			// wording.
			bottomLabel.text = ((!flag) ? BottomLabelNonVoice : BottomLabelVoice);
		}
	}
}
