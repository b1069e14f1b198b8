/*
 * Tuning information popup. Each time it is enabled, it asks TunerController whether an alternate
 * tuning and a capo are needed. From one of four cases it fills the title, message, string list
 * and capo texts. Labels with empty text are hidden. ShouldTune picks either the play button or
 * the tune button, and transpose shows only when transposition is possible. Each button and the
 * back press closes the tuning info through TunerController with a matching close reason. During
 * mini-game gameplay, back also closes that menu and shows the mission page.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TuningInformationPopup : SimpleMenuPage<TuningInformationPopup> {

	public static bool IsLocked { get; set; }
	
	private const string TitleCapo = "This song uses a capo";
	private const string TitleAlternativeTuning = "This song uses alternative tuning";
	private const string TitleAlternativeTuningWithCapo = "This song uses alternative tuning and a capo";
	private const string TitleNoAlternativeTuningNoCapo = "This song uses standard tuning";
	private const string TitleStandardTuning = "Standard tuning";

	private const string MessageCapo = "Place a capo before playing this song";
	private const string MessageAlternativeTuning = "Tune your instrument before playing this song";
	private const string MessageAlternativeTuningWithCapo = "Tune your instrument and then place a capo before playing this song";
	private const string MessageNoAlternativeTuningNoCapo = "Tune your instrument before playing this song";
	
	[SerializeField] public Text TitleText;
	[SerializeField] public Text MessageText;
	[SerializeField] public Text StringsText;
	[SerializeField] public Text CapoFretText;
	[SerializeField] public Button TransposeButton;
	[SerializeField] public Button TuneButton;
	[SerializeField] public Button PlayButton;
	
	private void OnEnable() {
		var tunerController = TunerController.Instance;
		bool useAlternateTuning = tunerController.UseAlternateTuning();
		int capoHeight = tunerController.GetCapoHeight();
		
		// A capo height above 0 means a capo is needed; 0 or below counts as no capo.
		if (useAlternateTuning && capoHeight > 0) {
			// GetTuningName adds the tuning name on a new line below the title when a name exists.
			TitleText.text = TitleAlternativeTuningWithCapo + GetTuningName(true);							
			MessageText.text = MessageAlternativeTuningWithCapo;
			StringsText.text = GetTuningStrings(tunerController);
			// The upper-cased ordinal from IntToOrdinal is appended right after the fret number.
			string ordinal = DictionaryExtensions.IntToOrdinal(capoHeight).ToUpper();
			CapoFretText.text =  "CAPO ON " + capoHeight + ordinal +" FRET";
		}
		else if (useAlternateTuning) {
			TitleText.text = TitleAlternativeTuning + GetTuningName(true);			
			MessageText.text = MessageAlternativeTuning;
			StringsText.text = GetTuningStrings(tunerController);
			CapoFretText.text = "NO CAPO";			
		}
		else if (capoHeight > 0) {
			TitleText.text = TitleCapo;
			MessageText.text = MessageCapo;
			// With standard tuning, the strings label shows the words "Standard tuning" instead of
			// a string list.
			StringsText.text = TitleStandardTuning;
			string ordinal = DictionaryExtensions.IntToOrdinal(capoHeight).ToUpper();
			CapoFretText.text =  "CAPO ON " + capoHeight + ordinal +" FRET";
		}
		else {
			TitleText.text = TitleNoAlternativeTuningNoCapo;			
			MessageText.text = MessageNoAlternativeTuningNoCapo;
			StringsText.text = TitleStandardTuning;			
			CapoFretText.text = "NO CAPO";
		}

		// Hides any label whose text came out empty, such as when the required tuning yields no
		// strings.
		StringsText.gameObject.SetActive(StringsText.text != string.Empty);
		CapoFretText.gameObject.SetActive(CapoFretText.text != string.Empty);

		bool shouldTune = tunerController.ShouldTune();
		
		// Play and tune are exclusive: exactly one of the two is shown.
		PlayButton.gameObject.SetActive(!shouldTune);
		TuneButton.gameObject.SetActive(shouldTune);
		TransposeButton.gameObject.SetActive(tunerController.IsTranspositionPossible());			
	}
	
	private static string GetTuningName(bool prefixNewLine = false) {
		// Passing false to GetRequiredTuning matches the call in GetTuningStrings, so the name and
		// the strings describe the same tuning.
		var name = Tuning.GetName(TunerController.Instance.GetRequiredTuning(false));
		
		// The newline is added only for a non-empty name, so a nameless tuning leaves the title
		// unchanged.
		if (prefixNewLine && name != string.Empty) {
			return "\n" + name;
		}
		
		return name;
	}
	
	private static string GetTuningStrings(TunerController tunerController) {
        // The strings of the required tuning are joined with a single space.
        return Tuning.GetTuning(tunerController.GetRequiredTuning(false)).HumanReadableStrings(" ");
	}
	
	public override void OnBackPressed() {
		TunerController.Instance.CloseTuningInfos(TunerController.CloseType.ClosedUserChoseToGoBack);

		// Only during mini-game gameplay does back also close that menu and return to the mission
		// page.
		if (MiniGameMain.GameplayGame) {
			PrivarenMenuManager.CloseMenu("MiniGame");
			MissionMenuPage.Show();
		}
	}
	
	public void OnTransposePressed() {
		TunerController.Instance.CloseTuningInfos(TunerController.CloseType.ClosedUserChoseToTranspose);
	}

	public void OnTunePressed() {
		TunerController.Instance.CloseTuningInfos(TunerController.CloseType.ClosedUserChoseToTune);
	}

	public void OnPlayPressed() {
		TunerController.Instance.CloseTuningInfos(TunerController.CloseType.ClosedUserChoseToPlay);
	}
}
