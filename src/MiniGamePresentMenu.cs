/*
 * Shows a screen in the mini-game that presents new chords, notes or tutorial text, and disables
 * the underlying UIPanel while it is open. Mini-game logic raises show events that the Show
 * overloads handle: they copy the items and page through them, one per ProcessPresentScreenClick.
 * Each page goes to a Present overload that builds the fretboard, sheet, keyboard, speaker or text
 * view in the center, and two frames later raises static events so listeners can draw and play the
 * item. After the last item, a further click calls Hide, which re-enables the panel, closes the
 * screen and raises OnHidePresentScreen. State shared across calls includes the page index, the
 * copied lists and a single center object that is created once and reused on later pages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MiniGamePresentMenu : MonoBehaviour
{
	/// <summary>
	/// Raised from PresentNew two frames after a chord shape is shown, with a delay of 0.5, unless
	/// the game type is Chord_Tap.
	/// </summary>
	public static event PlaySynthDelay_Tablature OnPlaySynthDelay_Tablature;

	/// <summary>
	/// Sheet counterpart, raised from the sheet PresentNew under the extra condition checked there.
	/// </summary>
	public static event PlaySynthDelay_Sheet OnPlaySynthDelay_Sheet;

	/// <summary>
	/// Raised at the end of Hide, after the screen is closed and the panel re-enabled.
	/// </summary>
	public static event OnPresentScreenHide OnHidePresentScreen;

	/// <summary>
	/// Raised with each chord shape that reaches PresentNew, including Chord_Play shapes that also
	/// go out as sheets.
	/// </summary>
	public static event IsPresentScreenFinished<MiniGame.ChordShape> OnPresentTablature;

	/// <summary>
	/// Raised with each sheet item that reaches PresentNew, including chord shapes converted by
	/// MiniGame.FretToSheet when instrument and sheet are shown together.
	/// </summary>
	public static event IsPresentScreenFinished<MiniGame.SheetNotes> OnPresentSheet;

	private void Awake()
	{
		// The screen starts closed; each Show handler opens it through Present.
		this.root.SetActive(false);
		// Overload resolution picks the Show that matches each event's item type. All five
		// subscriptions are removed in OnDestroy, so the static events keep no reference to a
		// destroyed menu.
		MiniGameGeneralLogic.OnShowPresent_Tablature += this.Show;
		MiniGameGeneralLogic.OnShowPresent_Text += this.Show;
		MiniGameGeneralLogic.OnShowPresent_Sheet += this.Show;
		MiniGameLickLogic.OnShowPresent_Text += this.Show;
		BendMinigame.OnShowPresent_Text += this.Show;
	}

	private void OnDestroy()
	{
		MiniGameGeneralLogic.OnShowPresent_Tablature -= this.Show;
		MiniGameGeneralLogic.OnShowPresent_Text -= this.Show;
		MiniGameGeneralLogic.OnShowPresent_Sheet -= this.Show;
		MiniGameLickLogic.OnShowPresent_Text -= this.Show;
		BendMinigame.OnShowPresent_Text -= this.Show;
	}

	private void Start()
	{
		this.FindPanel();
		// A hand guide is added only when finger colors are on. For fretted instruments this
		// happens only in Chord_Quiz and Chord_Play, and for piano only when neither the sheet
		// mini-game nor the combined instrument-and-sheet view is active. The hand is a new
		// instance under handRoot and is not kept in a field.
		if (!MiniGameMain.disableColorsForFingers)
		{
			if (MiniGameMain.syllabus != Instrument.Piano)
			{
				if (MiniGameMain.gameType == MiniGame.Content.Chord_Quiz || MiniGameMain.gameType == MiniGame.Content.Chord_Play)
				{
					this.Instantiator(this.handGO, this.handRoot, 1f, new Vector3(-120f, 120f, 0f));
				}
			}
			else if (!MiniGameMain.sheetMiniGame && !MiniGameMain.showInstrumentAndSheet)
			{
				this.Instantiator(this.handsGO, this.handRoot, 1f, new Vector3(-150f, 130f, 0f));
			}
		}
	}

	private void FindPanel()
	{
		// The panel is looked up three levels above this object and cached. Hide and each Present
		// call this again, so the panel is found even if a show event arrives before Start has
		// run.
		if (this.panel == null)
		{
			this.panel = base.transform.parent.parent.parent.GetComponent<UIPanel>();
		}
	}

	/// <summary>
	/// Each call shows the next item and advances currentIndex, and the call after the last item
	/// closes the screen. With two sheets, Show presents item 0 (index becomes 1), a click presents
	/// item 1 (index 2), and the next click finds 2 &gt;= 2, hides and resets the index to 0. An
	/// empty list hides on the first call. Sheets are paged in the sheet mini-game and for piano,
	/// tablatures otherwise.
	/// </summary>
	public void ProcessPresentScreenClick()
	{
		if (MiniGameMain.sheetMiniGame || MiniGameMain.syllabus == Instrument.Piano)
		{
			if (this.currentIndex >= this.sheets.Count)
			{
				this.Hide();
				this.currentIndex = 0;
			}
			else
			{
				this.Present(this.sheets[this.currentIndex]);
				this.currentIndex++;
			}
		}
		else if (this.currentIndex >= this.tablatures.Count)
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

	private void Hide()
	{
		// Piano Lick_Play hides the keys when its text is presented, so closing brings them back,
		// recalibrates the key lights and resumes gameplay.
		MiniGameMenus.IsPresentMenu = false;
		if (MiniGameMain.syllabus == Instrument.Piano && MiniGameMain.gameType == MiniGame.Content.Lick_Play)
		{
			PianoKeysUI.ShowPianoKeys(true);
			SingletonBehaviour<PianoKeysLighter>.Instance.CalibrateForMiniGame();
			SingletonBehaviour<MainGameplayController>.Instance.Pause(false);
		}
		this.FindPanel();
		// Undoes the panel disabling done when Present opened the screen.
		this.panel.enabled = true;
		this.root.SetActive(false);
		if (MiniGamePresentMenu.OnHidePresentScreen != null)
		{
			MiniGamePresentMenu.OnHidePresentScreen();
		}
	}

	/// <summary>
	/// The list is copied, so later changes to the caller's list do not affect paging; currentIndex
	/// is not reset here, only in Hide.
	/// </summary>
	private void Show(List<MiniGame.ChordShape> _list)
	{
		MiniGameMenus.IsPresentMenu = true;
		this.tablatures.Clear();
		this.tablatures.AddRange(_list);
		this.ProcessPresentScreenClick();
	}

	private void Show(List<MiniGame.SheetNotes> _list)
	{
		MiniGameMenus.IsPresentMenu = true;
		this.sheets.Clear();
		this.sheets.AddRange(_list);
		this.ProcessPresentScreenClick();
	}

	/// <summary>
	/// A single tutorial page that does not touch the lists or currentIndex, so a following
	/// ProcessPresentScreenClick pages through whichever list was loaded last.
	/// </summary>
	private void Show(MiniGame.TutorialInfo _text)
	{
		MiniGameMenus.IsPresentMenu = true;
		this.Present(_text);
	}

	/// <summary>
	/// Each Present hides the continue button and starts this coroutine, so the button reappears
	/// 1.5 seconds after every page is shown.
	/// </summary>
	private IEnumerator AllowToPress()
	{
		yield return new WaitForSeconds(1.5f);
		this.continueButtonGO.SetActive(true);
		yield break;
	}

	public void VideoButtonPressed()
	{
		// Plays the video link stored by the tutorial Present, which activates this button only
		// when that link is non-empty.
		PrivarenMoviePlayer.PlayFullScreenVideo(this.videoURL, null);
	}

	/// <summary>
	/// Creates the shared center object from the prefab only while none exists, placing it under
	/// rootCenterPart with a uniform scale and the given local position. Once it exists, later
	/// calls ignore the prefab, scale and position and only reactivate it, so every page shows the
	/// object built for the first one.
	/// </summary>
	private void Instantiator(GameObject _prefab, float _scale, Vector3 _center)
	{
		if (this.centerPart == null)
		{
			this.centerPart = UnityEngine.Object.Instantiate<GameObject>(_prefab);
			this.centerPart.transform.parent = this.rootCenterPart.transform;
			this.centerPart.transform.localScale = new Vector3(_scale, _scale, _scale);
			this.centerPart.transform.localPosition = _center;
		}
		if (!this.centerPart.activeSelf)
		{
			this.centerPart.SetActive(true);
		}
	}

	/// <summary>
	/// Unlike the other overload, this always creates a new instance under the given parent and
	/// keeps no reference to it.
	/// </summary>
	private void Instantiator(GameObject _prefab, Transform _root, float _scale, Vector3 _center)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(_prefab);
		gameObject.transform.parent = _root;
		gameObject.transform.localScale = new Vector3(_scale, _scale, _scale);
		gameObject.transform.localPosition = _center;
	}

	private void Present(MiniGame.ChordShape t)
	{
		// An item with an empty name is skipped completely: nothing is shown and the screen is not
		// opened.
		if (t.name == string.Empty)
		{
			return;
		}
		// Strings with fret -1 are unused. For strings {-1, 3, 2, 0, 1, 0} the count is 5, giving
		// "New Chord!"; only a count of exactly 1 gives "New Note!".
		int usedStringCount = 0;
		foreach (int fret in t.strings)
		{
			if (fret != -1)
			{
				usedStringCount++;
			}
		}
		if (usedStringCount == 1)
		{
			this.titleText.text = "New Note!";
		}
		else
		{
			this.titleText.text = "New Chord!";
		}
		MiniGameMenus.IsPresentMenu = true;
		this.continueButtonGO.SetActive(false);
		this.videoButton.SetActive(false);
		base.StartCoroutine(this.AllowToPress());
		// Chord_Quiz and Chord_Play use the instrument fretboard, Chord_Tap and Scale_Tap the tap
		// prefab, and Chord_Hearing the speaker. Any other type builds nothing and starts no
		// PresentNew, yet the screen below still opens.
		MiniGame.Content miniGame_Type = MiniGameMain.gameType;

		if (miniGame_Type != MiniGame.Content.Chord_Quiz)
		{
			if (miniGame_Type != MiniGame.Content.Chord_Play)
			{
				if (miniGame_Type != MiniGame.Content.Chord_Tap && miniGame_Type != MiniGame.Content.Scale_Tap)
				{
					if (miniGame_Type == MiniGame.Content.Chord_Hearing)
					{
						this.Instantiator(this.speakerGO, 1f, new Vector3(0f, -150f, 0f));
						this.centerPart.GetComponent<MiniGame_Speaker>().isPresentScreen = true;
						base.StartCoroutine(this.PresentNew(t));
					}
				}
				else
				{
					// The guitar tap view is lowered by 150; for a syllabus other than these
					// three, nothing is created here.
					if (MiniGameMain.syllabus == Instrument.Guitar)
					{
						this.Instantiator(this.guitarTapGO, 1f, new Vector3(0f, -150f, 0f));
					}
					else if (MiniGameMain.syllabus == Instrument.Ukulele)
					{
						this.Instantiator(this.ukuleleTapGO, 1f, Vector3.zero);
					}
					else if (MiniGameMain.syllabus == Instrument.Bass)
					{
						this.Instantiator(this.bassTapGO, 1f, Vector3.zero);
					}
					base.StartCoroutine(this.PresentNew(t));
				}
			}
			else
			{
				if (MiniGameMain.showInstrumentAndSheet)
				{
					// Builds, once, a container scaled to 0.7 under rootCenterPart that holds the
					// sheet at x -700 and the fretboard at x 700, both at 0.85. rootCenterPart
					// points at the container only while the two parts are parented and is then
					// restored. centerPart ends up as the container, so later pages reuse both
					// views through the activeSelf check below.
					if (this.centerPart == null)
					{
						GameObject rootCenterPart = this.rootCenterPart;
						GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(new GameObject());
						gameObject.transform.parent = this.rootCenterPart.transform;
						gameObject.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
						gameObject.transform.localPosition = Vector3.zero;
						this.rootCenterPart = gameObject;
						this.centerPart = UnityEngine.Object.Instantiate<GameObject>(this.sheetGO);
						this.centerPart.transform.parent = this.rootCenterPart.transform;
						this.centerPart.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);
						this.centerPart.transform.localPosition = new Vector3(-700f, -100f, 0f);
						this.centerPart.GetComponent<MiniGame_Sheet>().isPresentScreen = true;
						if (MiniGameMain.syllabus == Instrument.Guitar)
						{
							this.centerPart = UnityEngine.Object.Instantiate<GameObject>(this.guitarGO);
						}
						else if (MiniGameMain.syllabus == Instrument.Ukulele)
						{
							this.centerPart = UnityEngine.Object.Instantiate<GameObject>(this.ukuleleGO);
						}
						else if (MiniGameMain.syllabus == Instrument.Bass)
						{
							this.centerPart = UnityEngine.Object.Instantiate<GameObject>(this.bassGO);
						}
						this.centerPart.transform.parent = this.rootCenterPart.transform;
						this.centerPart.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);
						this.centerPart.transform.localPosition = new Vector3(700f, -100f, 0f);
						this.centerPart.GetComponent<MiniGame_Fretboard>().isPresentScreen = true;
						this.centerPart = gameObject;
						this.rootCenterPart = rootCenterPart;
					}
					if (!this.centerPart.activeSelf)
					{
						this.centerPart.SetActive(true);
					}
					// Together with the PresentNew call after this branch, the same item raises
					// both the sheet and the tablature events.
					base.StartCoroutine(this.PresentNew(MiniGame.FretToSheet(t.name, t.displayName, t.firstFret, t.strings)));
				}
				else
				{
					if (MiniGameMain.syllabus == Instrument.Guitar)
					{
						this.Instantiator(this.guitarGO, 0.9f, Vector3.zero);
						this.centerPart.GetComponent<MiniGame_Fretboard>().isPresentScreen = true;
					}
					else if (MiniGameMain.syllabus == Instrument.Ukulele)
					{
						this.Instantiator(this.ukuleleGO, 1f, Vector3.zero);
						this.centerPart.GetComponent<MiniGame_Fretboard>().isPresentScreen = true;
					}
					else if (MiniGameMain.syllabus == Instrument.Bass)
					{
						this.Instantiator(this.bassGO, 1f, Vector3.zero);
						this.centerPart.GetComponent<MiniGame_Fretboard>().isPresentScreen = true;
					}
				}
				// Runs for every Chord_Play page, whether or not the combined view was built.
				base.StartCoroutine(this.PresentNew(t));
			}
		}
		else
		{
			if (MiniGameMain.syllabus == Instrument.Guitar)
			{
				this.Instantiator(this.guitarGO, 0.9f, Vector3.zero);
				this.centerPart.GetComponent<MiniGame_Fretboard>().isPresentScreen = true;
			}
			else if (MiniGameMain.syllabus == Instrument.Ukulele)
			{
				this.Instantiator(this.ukuleleGO, 1f, Vector3.zero);
				this.centerPart.GetComponent<MiniGame_Fretboard>().isPresentScreen = true;
			}
			else if (MiniGameMain.syllabus == Instrument.Bass)
			{
				this.Instantiator(this.bassGO, 1f, Vector3.zero);
				this.centerPart.GetComponent<MiniGame_Fretboard>().isPresentScreen = true;
			}
			base.StartCoroutine(this.PresentNew(t));
		}
		// The underlying panel is disabled only when the screen opens, so paging does not touch it
		// again; Hide re-enables it.
		if (!this.root.activeSelf)
		{
			this.FindPanel();
			this.panel.enabled = false;
			this.root.SetActive(true);
		}
		// The appear animation restarts from the beginning on every page.
		this.newChordAnimator.SetAnimationToBeginning();
		this.newChordAnimator.PlayAppear();
	}

	private IEnumerator PresentNew(MiniGame.ChordShape t)
	{
		// Two end-of-frame waits put the events at least one full frame after Present created the
		// center views.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		if (MiniGamePresentMenu.OnPresentTablature != null)
		{
			MiniGamePresentMenu.OnPresentTablature(t);
		}
		// Chord_Tap presents the shape without synth playback; other types request it with a delay
		// of 0.5.
		if (MiniGameMain.gameType != MiniGame.Content.Chord_Tap && MiniGamePresentMenu.OnPlaySynthDelay_Tablature != null)
		{
			MiniGamePresentMenu.OnPlaySynthDelay_Tablature(0.5f, t);
		}
		yield break;
	}

	public void Present(MiniGame.TutorialInfo t)
	{
		// Piano keys are hidden for Lick_Play tutorials; Hide shows them again.
		if (MiniGameMain.syllabus == Instrument.Piano && MiniGameMain.gameType == MiniGame.Content.Lick_Play)
		{
			PianoKeysUI.ShowPianoKeys(false);
		}
		// Tutorial pages pass their title to the text view, so the chord title label's parent is
		// hidden.
		this.titleText.transform.parent.gameObject.SetActive(false);
		// Round mode is checked before game type. Round and Lick_Play both fill the shared text
		// view and show the video button only for a non-empty video link, Bend_Play shows the bend
		// prefab, and any other combination builds no center view.
		if (MiniGameMain.gameMode == MiniGame.GameMode.Round)
		{
			this.Instantiator(this.textGO, 1f, Vector3.zero);
			this.centerPart.GetComponent<MiniGameTextPresent>().Set(t.title, t.text);
			this.videoURL = t.video;
			if (!string.IsNullOrEmpty(t.video))
			{
				this.videoButton.SetActive(true);
			}
			else
			{
				this.videoButton.SetActive(false);
			}
		}
		else if (MiniGameMain.gameType == MiniGame.Content.Lick_Play)
		{
			this.Instantiator(this.textGO, 1f, Vector3.zero);
			this.centerPart.GetComponent<MiniGameTextPresent>().Set(t.title, t.text);
			this.videoURL = t.video;
			if (!string.IsNullOrEmpty(t.video))
			{
				this.videoButton.SetActive(true);
			}
			else
			{
				this.videoButton.SetActive(false);
			}
		}
		else if (MiniGameMain.gameType == MiniGame.Content.Bend_Play)
		{
			this.Instantiator(this.bendGO, 1f, Vector3.zero);
			this.videoButton.SetActive(false);
		}
		MiniGameMenus.IsPresentMenu = true;
		this.continueButtonGO.SetActive(false);
		base.StartCoroutine(this.AllowToPress());
		if (!this.root.activeSelf)
		{
			this.FindPanel();
			this.panel.enabled = false;
			this.root.SetActive(true);
		}
		this.newChordAnimator.SetAnimationToBeginning();
		this.newChordAnimator.PlayAppear();
	}

	private void Present(MiniGame.SheetNotes s)
	{
		// Same skip rule as for chord shapes: an empty name shows nothing and opens nothing.
		if (s.name == string.Empty)
		{
			return;
		}
		// One note in the array gives "New Note!"; two or more, and also zero, give "New Chord!".
		if (s.notes.Length == 1)
		{
			this.titleText.text = "New Note!";
		}
		else
		{
			this.titleText.text = "New Chord!";
		}
		MiniGameMenus.IsPresentMenu = true;
		this.continueButtonGO.SetActive(false);
		this.videoButton.SetActive(false);
		base.StartCoroutine(this.AllowToPress());
		// Sheet items have no tap branch. Chord_Quiz and Chord_Play show the sheet in the sheet
		// mini-game and the keyboard otherwise, Chord_Hearing shows the speaker, and other types
		// build nothing.
		MiniGame.Content miniGame_Type = MiniGameMain.gameType;
		if (miniGame_Type != MiniGame.Content.Chord_Quiz)
		{
			if (miniGame_Type != MiniGame.Content.Chord_Play)
			{
				if (miniGame_Type == MiniGame.Content.Chord_Hearing)
				{
					this.Instantiator(this.speakerGO, 1f, new Vector3(0f, -150f, 0f));
					this.centerPart.GetComponent<MiniGame_Speaker>().isPresentScreen = true;
					base.StartCoroutine(this.PresentNew(s));
				}
			}
			else
			{
				if (MiniGameMain.showInstrumentAndSheet)
				{
					// Same combined container as for chord shapes, with the piano keyboard on the
					// right instead of a fretboard.
					if (this.centerPart == null)
					{
						GameObject rootCenterPart = this.rootCenterPart;
						GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(new GameObject());
						gameObject.transform.parent = this.rootCenterPart.transform;
						gameObject.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
						gameObject.transform.localPosition = Vector3.zero;
						this.rootCenterPart = gameObject;
						this.centerPart = UnityEngine.Object.Instantiate<GameObject>(this.sheetGO);
						this.centerPart.transform.parent = this.rootCenterPart.transform;
						this.centerPart.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);
						this.centerPart.transform.localPosition = new Vector3(-700f, -100f, 0f);
						this.centerPart.GetComponent<MiniGame_Sheet>().isPresentScreen = true;
						this.centerPart = UnityEngine.Object.Instantiate<GameObject>(this.pianoGO);
						this.centerPart.transform.parent = this.rootCenterPart.transform;
						this.centerPart.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);
						this.centerPart.transform.localPosition = new Vector3(700f, -100f, 0f);
						this.centerPart.GetComponent<MiniGame_Keyboard>().isPresentScreen = true;
						this.centerPart = gameObject;
						this.rootCenterPart = rootCenterPart;
					}
					if (!this.centerPart.activeSelf)
					{
						this.centerPart.SetActive(true);
					}
					base.StartCoroutine(this.PresentNew(s));
				}
				else
				{
					if (MiniGameMain.sheetMiniGame)
					{
						this.Instantiator(this.sheetGO, 0.95f, new Vector3(0f, -70f, 0f));
						this.centerPart.GetComponent<MiniGame_Sheet>().isPresentScreen = true;
					}
					else
					{
						this.Instantiator(this.pianoGO, 1f, Vector3.zero);
						this.centerPart.GetComponent<MiniGame_Keyboard>().isPresentScreen = true;
					}
					base.StartCoroutine(this.PresentNew(s));
				}
			}
		}
		else
		{
			if (MiniGameMain.sheetMiniGame)
			{
				this.Instantiator(this.sheetGO, 0.95f, new Vector3(0f, -70f, 0f));
				this.centerPart.GetComponent<MiniGame_Sheet>().isPresentScreen = true;
			}
			else
			{
				this.Instantiator(this.pianoGO, 1f, Vector3.zero);
				this.centerPart.GetComponent<MiniGame_Keyboard>().isPresentScreen = true;
			}
			base.StartCoroutine(this.PresentNew(s));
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

	private IEnumerator PresentNew(MiniGame.SheetNotes s)
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		// Raised two frames after Present, as for chord shapes.
		if (MiniGamePresentMenu.OnPresentSheet != null)
		{
			MiniGamePresentMenu.OnPresentSheet(s);
		}
		// This is skipped when instrument and sheet are both shown for a tablature item, whose
		// tablature path plays it, so sound is not played twice.
		if (MiniGameMain.gameType != MiniGame.Content.Chord_Tap && (!MiniGameMain.showInstrumentAndSheet || MiniGameMain.sheetMiniGame || MiniGameMain.syllabus == Instrument.Piano) && MiniGamePresentMenu.OnPlaySynthDelay_Sheet != null)
		{
			MiniGamePresentMenu.OnPlaySynthDelay_Sheet(0.5f, s);
		}
		yield break;
	}

	/// <summary>
	/// Hidden when a page is presented and reactivated by AllowToPress after 1.5 seconds.
	/// </summary>
	public GameObject continueButtonGO;

	/// <summary>
	/// Activated only by the tutorial Present when its item has a video; chord and sheet pages hide
	/// it.
	/// </summary>
	public GameObject videoButton;

	/// <summary>
	/// The whole screen, inactive from Awake until the first Present and again after Hide.
	/// </summary>
	public GameObject root;

	public UILabel titleText;

	public NewChordAnimator newChordAnimator;

	/// <summary>
	/// Parent for the center view, temporarily replaced by a container while the combined
	/// instrument-and-sheet view is built.
	/// </summary>
	public GameObject rootCenterPart;

	/// <summary>
	/// The one center view shared by all pages, created lazily and not destroyed in this class;
	/// after a combined view is built it is the container, not an instrument.
	/// </summary>
	private GameObject centerPart;

	public GameObject guitarGO;

	public GameObject ukuleleGO;

	public GameObject bassGO;

	public GameObject speakerGO;

	public GameObject sheetGO;

	public GameObject pianoGO;

	public GameObject guitarTapGO;

	public GameObject ukuleleTapGO;

	public GameObject bassTapGO;

	public GameObject textGO;

	public GameObject bendGO;

	/// <summary>
	/// Parent for the hand guide that Start adds; handGO is used for fretted instruments and
	/// handsGO for piano.
	/// </summary>
	public Transform handRoot;

	public GameObject handGO;

	public GameObject handsGO;

	/// <summary>
	/// Set by the tutorial Present and read by VideoButtonPressed.
	/// </summary>
	private string videoURL;

	/// <summary>
	/// Found through FindPanel and disabled while the screen is open.
	/// </summary>
	private UIPanel panel;

	/// <summary>
	/// Index of the next item ProcessPresentScreenClick will present from the active list.
	/// </summary>
	private int currentIndex;

	/// <summary>
	/// Copies of the lists passed to Show; sheets are paged in the sheet mini-game and for piano,
	/// tablatures otherwise.
	/// </summary>
	private List<MiniGame.ChordShape> tablatures = new List<MiniGame.ChordShape>();

	private List<MiniGame.SheetNotes> sheets = new List<MiniGame.SheetNotes>();

	/// <summary>
	/// Item-type signature used by the OnPresentTablature and OnPresentSheet events.
	/// </summary>
	public delegate void IsPresentScreenFinished<T>(T item);

	/// <summary>
	/// Both synth delegates are invoked from PresentNew with a delay of 0.5.
	/// </summary>
	public delegate void PlaySynthDelay_Sheet(float delay, MiniGame.SheetNotes sheet);

	public delegate void PlaySynthDelay_Tablature(float delay, MiniGame.ChordShape tablature);

	public delegate void OnPresentScreenHide();
}
