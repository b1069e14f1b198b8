/*
 * Drives a modal screen that introduces new chords, notes and text lessons during a mini-game.
 * Static events from the game logic call a Show overload, which loads the item list and presents
 * the first item. Each later ProcessPresentScreenClick presents the next item, and stepping past
 * the end hides the screen and raises OnHidePresentScreen. Every Present overload builds or reuses
 * one shared center object (fretboard, keyboard, sheet, speaker or text) under rootCenterPart and
 * disables the parent UIPanel while root is shown. Two frames later it raises the static events
 * that let that object draw the item and play it through the synth.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MiniGamePresentMenu : MonoBehaviour
{
	/// <summary>
	/// Raised at the end of Hide, after the parent panel is re-enabled and root is deactivated.
	/// </summary>
	public delegate void HidePresentScreen();
	
	/// <summary>
	/// Generic, so one delegate type serves both OnPresentTablature and OnPresentSheet.
	/// </summary>
	public delegate void PresentTablatureEventHandler<T>(T chord);
	
	/// <summary>
	/// The float is the delay in seconds before the synth plays; the PresentNew coroutines always
	/// pass 0.5.
	/// </summary>
	public delegate void PlaySynthDelay_TablatureEventHandler(float delay, MiniGameData.Definition definition);
	
	public delegate void OnPlaySynthDelaySheetEventHandler(float delay, MiniGameData.SheetDefinition sheetDefinition);
	
	/// <summary>
	/// Every Present overload hides this, and AllowToPress shows it again 1.5 seconds later.
	/// </summary>
	public UnityEngine.GameObject continueButtonGO;
	
	public UnityEngine.GameObject videoButton;
	
	public UnityEngine.GameObject root;
	
	public UILabel titleText;
	
	public NewChordAnimator newChordAnimator;
	
	public UnityEngine.GameObject rootCenterPart;
	
	/// <summary>
	/// The single object shown in the middle of the screen, created lazily by Instantiator or by
	/// the combined Chord_Play layout and then reused by every later presentation.
	/// </summary>
	private UnityEngine.GameObject centerPart;
	
	public UnityEngine.GameObject guitarGO;
	
	public UnityEngine.GameObject ukuleleGO;
	
	public UnityEngine.GameObject bassGO;
	
	public UnityEngine.GameObject speakerGO;
	
	public UnityEngine.GameObject sheetGO;
	
	public UnityEngine.GameObject pianoGO;
	
	public UnityEngine.GameObject guitarTapGO;
	
	public UnityEngine.GameObject ukuleleTapGO;
	
	public UnityEngine.GameObject bassTapGO;
	
	public UnityEngine.GameObject textGO;
	
	public UnityEngine.GameObject bendGO;
	
	/// <summary>
	/// Awake deactivates this, so the hand objects Start creates under it are hidden along with it.
	/// </summary>
	public UnityEngine.Transform handRoot;
	
	public UnityEngine.GameObject handGO;
	
	public UnityEngine.GameObject handsGO;
	
	/// <summary>
	/// Written only by the Round and Lick_Play branches of Present(Content); VideoButtonPressed
	/// opens whatever value was stored last.
	/// </summary>
	private string videoURL;
	
	/// <summary>
	/// Cached UIPanel three levels up; it is disabled while root is shown and re-enabled by Hide.
	/// </summary>
	private UIPanel panel;
	
	/// <summary>
	/// Position of the next item to present in tablatures or sheets; it goes back to 0 when a
	/// sequence ends.
	/// </summary>
	private int currentIndex;
	
	/// <summary>
	/// Filled by Show(List&lt;Definition&gt;) for non-piano, non-sheet games, while sheets is used
	/// in every other case.
	/// </summary>
	private System.Collections.Generic.List<MiniGameData.Definition> tablatures = new System.Collections.Generic.List<MiniGameData.Definition>();
	
	private System.Collections.Generic.List<MiniGameData.SheetDefinition> sheets = new System.Collections.Generic.List<MiniGameData.SheetDefinition>();
	
	/// <summary>
	/// These events are static, so every subscriber hears them no matter which menu instance raises
	/// them.
	/// </summary>
	public static event HidePresentScreen OnHidePresentScreen;
	
	public static event PresentTablatureEventHandler<MiniGameData.Definition> OnPresentTablature;
	
	public static event PresentTablatureEventHandler<MiniGameData.SheetDefinition> OnPresentSheet;
	
	public static event PlaySynthDelay_TablatureEventHandler OnPlaySynthDelay_Tablature;
	
	public static event OnPlaySynthDelaySheetEventHandler OnPlaySynthDelay_Sheet;
	
	/// <summary>
	/// Starts hidden and hooks every Show overload to the game logic events that open the present
	/// screen.
	/// </summary>
	private void Awake()
	{
		this.root.SetActive(false);
		MiniGameGeneralLogic.OnShowPresent_Tablature += new MiniGameGeneralLogic.ShowPresentEventHandler<System.Collections.Generic.List<MiniGameData.Definition>>(this.Show);
		MiniGameGeneralLogic.OnShowPresent_Text += new MiniGameGeneralLogic.ShowPresentEventHandler<MiniGameData.Content>(this.Show);
		MiniGameGeneralLogic.OnShowPresent_Sheet += new MiniGameGeneralLogic.ShowPresentEventHandler<System.Collections.Generic.List<MiniGameData.SheetDefinition>>(this.Show);
		BendMinigame.OnShowPresent_Text += new System.Action<MiniGameData.Content>(this.Show);
		MGLickLogic.OnShowPresentText += new System.Action<MiniGameData.Content>(this.Show);
		this.handRoot.gameObject.SetActive(false);
		MiniGameMenus.IsPresentMenu = false;
	}
	
	private void OnDestroy()
	{
		// Removal with new delegate instances works because C# delegate equality compares target
		// and method, so these match the handlers added in Awake.
		MiniGameGeneralLogic.OnShowPresent_Tablature -= new MiniGameGeneralLogic.ShowPresentEventHandler<System.Collections.Generic.List<MiniGameData.Definition>>(this.Show);
		MiniGameGeneralLogic.OnShowPresent_Text -= new MiniGameGeneralLogic.ShowPresentEventHandler<MiniGameData.Content>(this.Show);
		MiniGameGeneralLogic.OnShowPresent_Sheet -= new MiniGameGeneralLogic.ShowPresentEventHandler<System.Collections.Generic.List<MiniGameData.SheetDefinition>>(this.Show);
		BendMinigame.OnShowPresent_Text -= new System.Action<MiniGameData.Content>(this.Show);
		MGLickLogic.OnShowPresentText -= new System.Action<MiniGameData.Content>(this.Show);
	}
	
	private void Start()
	{
		this.FindPanel();
		if (!MiniGameMain.DisableColorsForFingers)
		{
			// Non-piano instruments get one hand, and only in Chord_Quiz or Chord_Play; the return
			// keeps the piano branch below from running for them.
			if (ProfileManager.CurrentInstrument != Instrument.Piano)
			{
				if (MiniGameMain.MiniGameType == MiniGameData.MiniGameType.Chord_Quiz || MiniGameMain.MiniGameType == MiniGameData.MiniGameType.Chord_Play)
				{
					this.Instantiator(this.handGO, this.handRoot, 1f, new UnityEngine.Vector3(-120f, 120f, 0f));
				}
				return;
			}
			// Piano gets the two-hand object unless the game uses sheets or shows the instrument
			// and the sheet together.
			if (!MiniGameMain.SheetMiniGame)
			{
				if (!SingletonBehaviour<MiniGameMain>.Instance.ScriptInfo.ShowInstrumentAndSheet)
				{
					this.Instantiator(this.handsGO, this.handRoot, 1f, new UnityEngine.Vector3(-150f, 130f, 0f));
				}
			}
		}
	}
	
	/// <summary>
	/// FindPanel is also called by Hide and the Present overloads before they touch the panel, so
	/// they work even if they run before Start.
	/// </summary>
	private void FindPanel()
	{
		if (this.panel == null)
		{
			this.panel = this.transform.parent.parent.parent.GetComponent<UIPanel>();
		}
	}
	
	/// <summary>
	/// Advances through the loaded list one item per call. With two items, Show presents [0] and
	/// sets currentIndex to 1, the next click presents [1] and sets it to 2, and the third click
	/// hides the screen and resets it to 0. An empty list hides at once.
	/// </summary>
	public void ProcessPresentScreenClick()
	{
		// Piano and sheet games step through sheets, and all other games step through tablatures.
		if (!MiniGameMain.SheetMiniGame && ProfileManager.CurrentInstrument != Instrument.Piano)
		{
			if (this.currentIndex >= this.tablatures.Count)
			{
				this.Hide();
				this.currentIndex = 0;
			}
			else
			{
				this.Present(this.tablatures[this.currentIndex]);
				this.currentIndex++;
			}
		}
		else if (this.currentIndex >= this.sheets.Count)
		{
			this.Hide();
			this.currentIndex = 0;
		}
		else
		{
			this.Present(this.sheets[this.currentIndex]);
			this.currentIndex++;
		}
		// Runs on every click, including the one that closes the screen.
		if (MenuPage<PianoKeysMenuPage>.Instance == null)
		{
			MGLickMenuPage.ShowUI(true);
		}
		// currentIndex is 0 only when the sequence has just ended. The pause trigger then comes
		// back only in the two quiz modes, and it stays hidden while items remain.
		if (this.currentIndex == 0)
		{
			if (MiniGameMain.MiniGameType != MiniGameData.MiniGameType.Chord_Quiz && MiniGameMain.MiniGameType != MiniGameData.MiniGameType.Question_Quiz)
				PauseMenuTrigger.Hide();
			else
				PauseMenuTrigger.Show();
		}
		else
			PauseMenuTrigger.Hide();
	}
	
	private void Hide()
	{
		MiniGameMenus.IsPresentMenu = false;
		// Restores the piano keys that Present(Content) hides for piano Lick_Play.
		if (ProfileManager.CurrentInstrument == 
Instrument.Piano && MiniGameMain.MiniGameType == MiniGameData.MiniGameType.Lick_Play)
		{
			PianoKeysMenuPage.Show();
			SingletonBehaviour<MainGameplayController>.Instance.Pause(false, true);
			SingletonBehaviour<PianoKeysLighter>.Instance.RunAfterInitialization(new System.Action(SingletonBehaviour<PianoKeysLighter>.Instance.CalibrateForMiniGame));
		}
		this.FindPanel();
		// Reverses the panel disabling done when root was activated in Present.
		this.panel.enabled = true;
		this.root.SetActive(false);
		if (MiniGamePresentMenu.OnHidePresentScreen != null)
		{
			MiniGamePresentMenu.OnHidePresentScreen.Invoke();
		}
	}
	
	/// <summary>
	/// Replaces the list and presents from currentIndex, which is 0 whenever the previous sequence
	/// ran to its end.
	/// </summary>
	private void Show(System.Collections.Generic.List<MiniGameData.Definition> definitions)
	{
		MiniGameMenus.IsPresentMenu = true;
		this.tablatures.Clear();
		this.tablatures.AddRange(definitions);
		this.ProcessPresentScreenClick();
	}

	private void Show(System.Collections.Generic.List<MiniGameData.SheetDefinition> actions)
	{
		MiniGameMenus.IsPresentMenu = true;
		this.sheets.Clear();
		this.sheets.AddRange(actions);
		this.ProcessPresentScreenClick();
	}
	
	/// <summary>
	/// Presents a single text content item without touching the item lists or currentIndex.
	/// </summary>
	private void Show(MiniGameData.Content content)
	{
		MiniGameMenus.IsPresentMenu = true;
		PauseMenuTrigger.Hide();
		this.Present(content);
	}
	
	/// <summary>
	/// Keeps the continue button hidden for 1.5 seconds after each presentation, so the screen
	/// cannot be dismissed before then.
	/// </summary>
	private System.Collections.IEnumerator AllowToPress()
	{
		yield return new UnityEngine.WaitForSeconds(1.5f);
		this.continueButtonGO.SetActive(true);
	}
	
	public void VideoButtonPressed()
	{
		VideoLauncher.OpenVideo(this.videoURL, null);
	}
	
	/// <summary>
	/// Creates centerPart only when none exists. Later calls ignore thing, size and v and just
	/// reactivate the existing object, so the first prefab presented stays for the rest of this
	/// menu's life.
	/// </summary>
	private void Instantiator(UnityEngine.GameObject thing, float size, UnityEngine.Vector3 v)
	{
		if (this.centerPart == null)
		{
			this.centerPart = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(thing);
			this.centerPart.transform.parent = this.rootCenterPart.transform;
			this.centerPart.transform.localScale = new UnityEngine.Vector3(size, size, size);
			this.centerPart.transform.localPosition = v;
		}
		if (!this.centerPart.activeSelf)
		{
			this.centerPart.SetActive(true);
		}
	}
	
	/// <summary>
	/// Always creates a new instance under the given parent and keeps no reference to it.
	/// </summary>
	private void Instantiator(UnityEngine.GameObject thing, UnityEngine.Transform parent, float size, UnityEngine.Vector3 v)
	{
		UnityEngine.GameObject gameObject = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(thing);
		gameObject.transform.parent = parent;
		gameObject.transform.localScale = new UnityEngine.Vector3(size, size, size);
		gameObject.transform.localPosition = v;
	}
	
	/// <summary>
	/// Items with an empty name are skipped without changing the screen, though the caller still
	/// advances currentIndex.
	/// </summary>
	private void Present(MiniGameData.Definition set)
	{
		if (set.name == string.Empty)
		{
			return;
		}
		// Entries other than -1 count as notes. For example, {-1,3,2,0,1,0} gives 5 and the title
		// "New Chord!", and {-1,-1,-1,5,-1,-1} gives 1 and "New Note!". Zero notes also keeps "New
		// Chord!".
		int noteCount = 0;
		int[] strings = set.strings;
		for (int i = 0; i < strings.Length; i++)
		{
			int fret = strings[i];
			if (fret != -1)
				noteCount++;
		}
		string title = "New Chord!";
		if (noteCount == 1)
		{
			title = "New Note!";
		}
		this.titleText.text = title;
		MiniGameMenus.IsPresentMenu = true;
		this.continueButtonGO.SetActive(false);
		this.videoButton.SetActive(false);
		this.StartCoroutine(this.AllowToPress());
		// Game types without a case get no center object and no PresentNew, but root and the
		// animation are still shown.
		switch (MiniGameMain.MiniGameType)
		{
		case MiniGameData.MiniGameType.Chord_Quiz:
			if (ProfileManager.CurrentInstrument == Instrument.Guitar)
			{
				this.Instantiator(this.guitarGO, 0.9f, UnityEngine.Vector3.zero);
				this.centerPart.GetComponent<MiniGame_Fretboard>().isPresentScreen = true;
			}
			else if (ProfileManager.CurrentInstrument == Instrument.Ukulele)
			{
				this.Instantiator(this.ukuleleGO, 1f, UnityEngine.Vector3.zero);
				this.centerPart.GetComponent<MiniGame_Fretboard>().isPresentScreen = true;
			}
			else if (ProfileManager.CurrentInstrument == Instrument.Bass)
			{
				this.Instantiator(this.bassGO, 1f, UnityEngine.Vector3.zero);
				this.centerPart.GetComponent<MiniGame_Fretboard>().isPresentScreen = true;
			}
			this.StartCoroutine(this.PresentNew(set));
			break;
		case MiniGameData.MiniGameType.Chord_Play:
			// Builds a layout with the sheet on the left and the fretboard on the right, both at
			// 0.85 inside a 0.7-scaled container.
			if (SingletonBehaviour<MiniGameMain>.Instance.ScriptInfo.ShowInstrumentAndSheet)
			{
				if (this.centerPart == null)
				{
					// rootCenterPart is swapped to the new container so both children are parented
					// to it, and it is restored afterwards.
					UnityEngine.GameObject gameObject = this.rootCenterPart;
					UnityEngine.GameObject gameObject2 = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(new UnityEngine.GameObject());
					gameObject2.transform.parent = this.rootCenterPart.transform;
					gameObject2.transform.localScale = new UnityEngine.Vector3(0.7f, 0.7f, 0.7f);
					gameObject2.transform.localPosition = UnityEngine.Vector3.zero;
					this.rootCenterPart = gameObject2;
					this.centerPart = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(this.sheetGO);
					this.centerPart.transform.parent = this.rootCenterPart.transform;
					this.centerPart.transform.localScale = new UnityEngine.Vector3(0.85f, 0.85f, 0.85f);
					this.centerPart.transform.localPosition = new UnityEngine.Vector3(-700f, -100f, 0f);
					this.centerPart.GetComponent<MiniGame_Sheet>().isPresentScreen = true;
					if (ProfileManager.CurrentInstrument == Instrument.Guitar)
					{
						this.centerPart = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(this.guitarGO);
					}
					else if (ProfileManager.CurrentInstrument == Instrument.Ukulele)
					{
						this.centerPart = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(this.ukuleleGO);
					}
					else if (ProfileManager.CurrentInstrument == Instrument.Bass)
					{
						this.centerPart = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(this.bassGO);
					}
					this.centerPart.transform.parent = this.rootCenterPart.transform;
					this.centerPart.transform.localScale = new UnityEngine.Vector3(0.85f, 0.85f, 0.85f);
					this.centerPart.transform.localPosition = new UnityEngine.Vector3(700f, -100f, 0f);
					this.centerPart.GetComponent<MiniGame_Fretboard>().isPresentScreen = true;
					// From here on centerPart is the container, so the activation check and later
					// calls act on the whole pair.
					this.centerPart = gameObject2;
					this.rootCenterPart = gameObject;
				}
				if (!this.centerPart.activeSelf)
				{
					this.centerPart.SetActive(true);
				}
				// Passes a definition rebuilt from set's name, displayName, firstFret and strings
				// instead of set itself.
				this.StartCoroutine(this.PresentNew(MiniGameData.CreateDefinition(set.name, set.displayName, set.firstFret, set.strings)));
			}
			else if (ProfileManager.CurrentInstrument == Instrument.Guitar)
			{
				this.Instantiator(this.guitarGO, 0.9f, UnityEngine.Vector3.zero);
				this.centerPart.GetComponent<MiniGame_Fretboard>().isPresentScreen = true;
			}
			else if (ProfileManager.CurrentInstrument == Instrument.Ukulele)
			{
				this.Instantiator(this.ukuleleGO, 1f, UnityEngine.Vector3.zero);
				this.centerPart.GetComponent<MiniGame_Fretboard>().isPresentScreen = true;
			}
			else if (ProfileManager.CurrentInstrument == Instrument.Bass)
			{
				this.Instantiator(this.bassGO, 1f, UnityEngine.Vector3.zero);
				this.centerPart.GetComponent<MiniGame_Fretboard>().isPresentScreen = true;
			}
			this.StartCoroutine(this.PresentNew(set));
			break;
		// The tap prefabs get no isPresentScreen flag. Because Instantiator reuses centerPart,
		// only the first prefab of a session is ever created.
		case MiniGameData.MiniGameType.Chord_Tap:
		case MiniGameData.MiniGameType.Scale_Tap:
			if (ProfileManager.CurrentInstrument == Instrument.Guitar)
			{
				this.Instantiator(this.guitarTapGO, 1f, new UnityEngine.Vector3(0f, -150f, 0f));
			}
			else if (ProfileManager.CurrentInstrument == Instrument.Ukulele)
			{
				this.Instantiator(this.ukuleleTapGO, 1f, UnityEngine.Vector3.zero);
			}
			else if (ProfileManager.CurrentInstrument == Instrument.Bass)
			{
				this.Instantiator(this.bassTapGO, 1f, UnityEngine.Vector3.zero);
			}
			this.StartCoroutine(this.PresentNew(set));
			break;
		case MiniGameData.MiniGameType.Chord_Hearing:
			this.Instantiator(this.speakerGO, 1f, new UnityEngine.Vector3(0f, -150f, 0f));
			this.centerPart.GetComponent<MiniGame_Speaker>().isPresentScreen = true;
			this.StartCoroutine(this.PresentNew(set));
			break;
		}
		// Activates root and disables the panel only on the first item of a sequence; later items
		// reuse the open screen.
		if (!this.root.activeSelf)
		{
			this.FindPanel();
			this.panel.enabled = false;
			this.root.SetActive(true);
		}
		// Restarts the appear animation for every item, even when root was already showing.
		this.newChordAnimator.SetAnimationToBeginning();
		this.newChordAnimator.PlayAppear();
	}
	
	/// <summary>
	/// Waits two frame ends before raising events, so components instantiated by Present in this
	/// frame have had their Start called by the time they receive the item.
	/// </summary>
	private System.Collections.IEnumerator PresentNew(MiniGameData.Definition set)
	{
		yield return new UnityEngine.WaitForEndOfFrame();
		yield return new UnityEngine.WaitForEndOfFrame();
		if (MiniGamePresentMenu.OnPresentTablature != null)
		{
			MiniGamePresentMenu.OnPresentTablature.Invoke(set);
		}
		// Every type except Chord_Tap schedules sound half a second later, so Scale_Tap still
		// plays.
		if (MiniGameMain.MiniGameType != MiniGameData.MiniGameType.Chord_Tap && MiniGamePresentMenu.OnPlaySynthDelay_Tablature != null)
		{
			MiniGamePresentMenu.OnPlaySynthDelay_Tablature.Invoke(0.5f, set);
		}
	}

	/// <summary>
	/// Public entry for text lessons. It chooses the text panel or the bend prefab by mode and type
	/// and hides the chord title row.
	/// </summary>
	public void Present(MiniGameData.Content content)
	{
		// Hide shows these keys again for the same instrument and game type.
		if (ProfileManager.CurrentInstrument == Instrument.Piano && MiniGameMain.MiniGameType == MiniGameData.MiniGameType.Lick_Play)
		{
			PianoKeysMenuPage.Hide();
		}
		this.titleText.transform.parent.gameObject.SetActive(false);
		// Round mode is checked before the game type, so Lick_Play in Round mode takes this
		// branch.
		if (MiniGameMain.MiniGameMode == MiniGameData.MiniGameMode.Round)
		{
			this.Instantiator(this.textGO, 1f, UnityEngine.Vector3.zero);
			this.centerPart.GetComponent<MiniGameTextPresent>().Set(content.title, content.text);
			this.videoURL = content.video;
			// Only an exact empty string hides the button here, while the Lick_Play branch also
			// treats null as no video.
			if (!(content.video == string.Empty))
			{
				this.videoButton.SetActive(true);
			}
			else
			{
				this.videoButton.SetActive(false);
			}
		}
		else if (MiniGameMain.MiniGameType == MiniGameData.MiniGameType.Lick_Play)
		{
			this.Instantiator(this.textGO, 1f, UnityEngine.Vector3.zero);
			this.centerPart.GetComponent<MiniGameTextPresent>().Set(content.title, content.text);
			this.videoURL = content.video;
			if (!string.IsNullOrEmpty(content.video))
			{
				this.videoButton.SetActive(true);
			}
			else
			{
				this.videoButton.SetActive(false);
			}
		}
		else if (MiniGameMain.MiniGameType == MiniGameData.MiniGameType.Bend_Play)
		{
			this.Instantiator(this.bendGO, 1f, UnityEngine.Vector3.zero);
			this.videoButton.SetActive(false);
		}
		MiniGameMenus.IsPresentMenu = true;
		this.continueButtonGO.SetActive(false);
		this.StartCoroutine(this.AllowToPress());
		if (!this.root.activeSelf)
		{
			this.FindPanel();
			this.panel.enabled = false;
			this.root.SetActive(true);
		}
		this.newChordAnimator.SetAnimationToBeginning();
		this.newChordAnimator.PlayAppear();
	}

	/// <summary>
	/// Sheet counterpart of Present(Definition), used for piano and sheet games and drawn on a
	/// sheet, keyboard or speaker.
	/// </summary>
	private void Present(MiniGameData.SheetDefinition action)
	{
		if (action.name == string.Empty)
		{
			return;
		}
		string title = "New Chord!";
		// Exactly one note gives "New Note!", and any other count, including zero, keeps "New
		// Chord!".
		if (action.notes.Length == 1)
		{
			title = "New Note!";
		}
		this.titleText.text = title;
		MiniGameMenus.IsPresentMenu = true;
		this.continueButtonGO.SetActive(false);
		this.videoButton.SetActive(false);
		this.StartCoroutine(this.AllowToPress());
		switch (MiniGameMain.MiniGameType)
		{
		// The sheet view is used for sheet games and the keyboard for piano otherwise. Sheet items
		// have no Chord_Tap or Scale_Tap case.
		case MiniGameData.MiniGameType.Chord_Quiz:
			if (MiniGameMain.SheetMiniGame)
			{
				this.Instantiator(this.sheetGO, 0.95f, new UnityEngine.Vector3(0f, -70f, 0f));
				this.centerPart.GetComponent<MiniGame_Sheet>().isPresentScreen = true;
			}
			else
			{
				this.Instantiator(this.pianoGO, 1f, UnityEngine.Vector3.zero);
				this.centerPart.GetComponent<MiniGame_Keyboard>().isPresentScreen = true;
			}
			this.StartCoroutine(this.PresentNew(action));
			break;
		case MiniGameData.MiniGameType.Chord_Play:
			// Same container layout as the tablature version, with the keyboard in the fretboard's
			// place on the right.
			if (SingletonBehaviour<MiniGameMain>.Instance.ScriptInfo.ShowInstrumentAndSheet)
			{
				if (this.centerPart == null)
				{
					UnityEngine.GameObject gameObject = this.rootCenterPart;
					UnityEngine.GameObject gameObject2 = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(new UnityEngine.GameObject());
					gameObject2.transform.parent = this.rootCenterPart.transform;
					gameObject2.transform.localScale = new UnityEngine.Vector3(0.7f, 0.7f, 0.7f);
					gameObject2.transform.localPosition = UnityEngine.Vector3.zero;
					this.rootCenterPart = gameObject2;
					this.centerPart = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(this.sheetGO);
					this.centerPart.transform.parent = this.rootCenterPart.transform;
					this.centerPart.transform.localScale = new UnityEngine.Vector3(0.85f, 0.85f, 0.85f);
					this.centerPart.transform.localPosition = new UnityEngine.Vector3(-700f, -100f, 0f);
					this.centerPart.GetComponent<MiniGame_Sheet>().isPresentScreen = true;
					this.centerPart = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(this.pianoGO);
					this.centerPart.transform.parent = this.rootCenterPart.transform;
					this.centerPart.transform.localScale = new UnityEngine.Vector3(0.85f, 0.85f, 0.85f);
					this.centerPart.transform.localPosition = new UnityEngine.Vector3(700f, -100f, 0f);
					this.centerPart.GetComponent<MiniGame_Keyboard>().isPresentScreen = true;
					this.centerPart = gameObject2;
					this.rootCenterPart = gameObject;
				}
				if (!this.centerPart.activeSelf)
				{
					this.centerPart.SetActive(true);
				}
				this.StartCoroutine(this.PresentNew(action));
			}
			else
			{
				if (MiniGameMain.SheetMiniGame)
				{
					this.Instantiator(this.sheetGO, 0.95f, new UnityEngine.Vector3(0f, -70f, 0f));
					this.centerPart.GetComponent<MiniGame_Sheet>().isPresentScreen = true;
				}
				else
				{
					this.Instantiator(this.pianoGO, 1f, UnityEngine.Vector3.zero);
					this.centerPart.GetComponent<MiniGame_Keyboard>().isPresentScreen = true;
				}
				this.StartCoroutine(this.PresentNew(action));
			}
			break;
		case MiniGameData.MiniGameType.Chord_Hearing:
			this.Instantiator(this.speakerGO, 1f, new UnityEngine.Vector3(0f, -150f, 0f));
			this.centerPart.GetComponent<MiniGame_Speaker>().isPresentScreen = true;
			this.StartCoroutine(this.PresentNew(action));
			break;
		}
		if (!this.root.activeSelf)
		{
			this.FindPanel();
			this.panel.enabled = false;
			this.root.SetActive(true);
		}
		this.newChordAnimator.SetAnimationToBeginning();
		this.newChordAnimator.PlayAppear();
	}
	
	/// <summary>
	/// Same two-frame wait as the tablature version before raising OnPresentSheet.
	/// </summary>
	private System.Collections.IEnumerator PresentNew(MiniGameData.SheetDefinition action)
	{
		yield return new UnityEngine.WaitForEndOfFrame();
		yield return new UnityEngine.WaitForEndOfFrame();
		if (MiniGamePresentMenu.OnPresentSheet != null)
		{
			MiniGamePresentMenu.OnPresentSheet.Invoke(action);
		}
		// Unlike the tablature version, sound is also skipped when the instrument and sheet are
		// shown together for a tablature item, whose tablature version plays it.
		if (MiniGameMain.MiniGameType != MiniGameData.MiniGameType.Chord_Tap && (!SingletonBehaviour<MiniGameMain>.Instance.ScriptInfo.ShowInstrumentAndSheet || MiniGameMain.SheetMiniGame || ProfileManager.CurrentInstrument == Instrument.Piano) && MiniGamePresentMenu.OnPlaySynthDelay_Sheet != null)
		{
			MiniGamePresentMenu.OnPlaySynthDelay_Sheet.Invoke(0.5f, action);
		}
	}
}
