/*
 * Runs a tap-the-chord exercise on a six-string diagram. While a touch or the left mouse button is
 * held, Update raycasts into per-string, per-fret colliders and records the fret touched on each
 * string. On release, a touch on one string places, moves or removes a dot and plays that note. A
 * swipe across two or more strings commits the dots in that range as the answer. It then checks
 * that answer against the target tablature and raises the correct or wrong event. The target
 * arrives through ChangeAnimation or Present, and Present resets the diagram for it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MiniGame_Tap : MonoBehaviour 
{
	public delegate void OnAnswer_Handler();
    public static event OnAnswer_Handler OnCorrectAnswer;
    public static event OnAnswer_Handler OnWrongAnswer;
	
	public delegate void OnPlaySynth_Handler(TablatureNonChallenge targetTablature);
    public static event OnPlaySynth_Handler OnPlaySynth;

	public UILabel chordName;
	public UILabel[] topLabels;
	public UISprite[] strings;
	public GameObject[] dotsGO;
	public GameObject fret;
	public UILabel fretNumber;
	public GameObject topBarFull;
	public Animation[] dotAnimations;
	public Animation diagramAnimation;
	
	bool isPresentScreen;
	Camera mainCamera;
	bool clicked;
	
	/// <summary>
	/// Indexed [string, fret]. Awake fills it from children named "string/fret", and those names
	/// are later parsed back by CheckHit and Click.
	/// </summary>
	BoxCollider[,] colliders = new BoxCollider[6,4];
	/// <summary>
	/// Per string, the fret (1 to 4) touched during the current press, or -1 when the string was
	/// not touched. It is cleared to -1 after every release.
	/// </summary>
	int[] stringsSwiped = new int[6];
	/// <summary>
	/// Per string, the fret value chosen by single taps, with 0 meaning no dot. A strum copies it
	/// into tapTablature and then resets it to 0.
	/// </summary>
	int[] dotsPressed = new int[6];
	int howManyStrings;
	int fretStarting;
	
	/// <summary>
	/// Kept as a field so the release frame can still read the last raycast hit from the frames
	/// while the press was held.
	/// </summary>
	RaycastHit hit;
	
	TablatureNonChallenge rightTablature;
	TablatureNonChallenge tapTablature;
	
	void Awake() {
		mainCamera = GameObject.Find("Root/UI Root/Camera").GetComponent<Camera>();
		
		// Holds the player's committed answer; every string starts at -1 until a strum writes to
		// it.
		tapTablature = new TablatureNonChallenge(string.Empty, string.Empty, 0, new List<int>{-1,-1,-1,-1,-1,-1}, false, false);
		
		for(int i = 0; i < dotsGO.Length; i++) {
			for(int j = 0; j < 4; j++) {				
				string indexer = i + "/" + j;
				colliders[i,j] = transform.Find("Root/Animation/Colliders/" + indexer).GetComponent<BoxCollider>();
			}
		}
		
		for(int i = 0; i < dotsGO.Length; i++) {
			stringsSwiped[i] = -1;
		}
		
		MiniGame2_TapChord.OnChangeTablature += ChangeAnimation;
		MiniGame2_TapChord.OnCorrectAnswer += CorrectAnimation;
		MiniGame2_TapChord.OnWrongAnswer += WrongAnimation;
		MiniGameAnimationCaller.OnChangeChord += ChangeChord;
	}
	
	/// <summary>
	/// Awake always subscribes to the quiz events; a present-screen instance drops them here and
	/// listens only for OnPresentTablature, and OnDestroy undoes whichever set is active.
	/// </summary>
	void Start() {
		if(isPresentScreen) {
	        MiniGamePresentMenu.OnPresentTablature += Present;
			MiniGame2_TapChord.OnChangeTablature -= ChangeAnimation;
			MiniGame2_TapChord.OnCorrectAnswer -= CorrectAnimation;
			MiniGame2_TapChord.OnWrongAnswer -= WrongAnimation;
			MiniGameAnimationCaller.OnChangeChord -= ChangeChord;
		}
	}	
	
	void OnDestroy() {		
		if(!isPresentScreen) {
			MiniGame2_TapChord.OnChangeTablature -= ChangeAnimation;
			MiniGame2_TapChord.OnCorrectAnswer -= CorrectAnimation;
			MiniGame2_TapChord.OnWrongAnswer -= WrongAnimation;
			MiniGameAnimationCaller.OnChangeChord -= ChangeChord;
		}
		else {
			MiniGamePresentMenu.OnPresentTablature -= Present;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(MiniGameMain.MiniGameType != MiniGameType.Chord_Tap || MiniGameMenus.IsAnyMenuActive) {
			return;
		}
		
		// Touches take precedence over the mouse, and every touch is raycast each frame, so
		// several fingers can mark several strings at once.
		if(Input.touchCount > 0) {
			if(mainCamera != null) {	
				for(int t = 0; t < Input.touchCount; t++) {
					Ray touchRay = mainCamera.ScreenPointToRay(Input.GetTouch(t).position);	
					if(Physics.Raycast(touchRay, out hit)) {
						CheckHit(hit.collider.transform.parent.name, hit.collider.transform.name);	
					}
				}
			}
		}
		else if(Input.GetMouseButton(0)) {
			if(mainCamera != null) {	
				Ray touchRay = mainCamera.ScreenPointToRay(Input.mousePosition);	
				if(Physics.Raycast(touchRay, out hit)) {
					CheckHit(hit.collider.transform.parent.name, hit.collider.transform.name);	
				}
			}
		}
		else {
			// The clicked flag makes the release logic run once per press, on the first frame with
			// no input.
			if(clicked) {
				clicked = false;
				
				for(int i = dotsGO.Length - 1; i >= 0 ; i--) {
					if(stringsSwiped[i] != -1) {
						howManyStrings++;
					}
				}
				
				// A press on exactly one string edits that string's dot and does not check the
				// answer.
				if(howManyStrings == 1) {
					howManyStrings = 0;
					
					string tag = string.Empty;
					
					if(hit.collider != null && hit.collider.transform.parent != null) {	
						tag = hit.collider.transform.parent.name;
						int index = 0;
						int.TryParse(tag, out index);
						bool activeSelf = false;
						
						if(index >= 0 && index <= dotsGO.Length - 1) {								
							activeSelf = dotsGO[index].activeSelf;
						
							// 0 means the string has no dot, so a new one is placed. 2 means the
							// existing dot is where the touch landed, so it is removed and stored
							// as 0. 1 means the dot is elsewhere on that string, so it moves.
							int dotVariance = 0;
						
							if(activeSelf) {
								if(dotsGO[index].transform.position == hit.collider.transform.position) {
									dotVariance = 2;
								}
								else {
									dotVariance = 1;
								}
							}
							else {
								dotVariance = 0;
							}
							
							if(dotVariance != 2) {
								dotsPressed[index] = stringsSwiped[index];
							}
							else {
								dotsPressed[index] = 0;
							}
							
							StartCoroutine(DisplayDot(true, index, hit.collider.transform.position, dotVariance));
							
							// Collider names are fret indices 0 to 3, so adding 1 gives the same
							// fret number that Click stores.
							int stringFretPressed = 0;
							int.TryParse(hit.collider.name, out stringFretPressed);
							
							if(dotVariance == 0) {
								StartCoroutine(PlayNote(index, stringFretPressed + 1, fretStarting, 0));
							}
							else if(dotVariance == 1) {
								// The 0.25 second delay matches DisplayDot, which hides the old
								// dot for 0.25 seconds before showing the moved one. Removing a
								// dot plays nothing.
								StartCoroutine(PlayNote(index, stringFretPressed + 1, fretStarting, 0.25f));
							}
						}
					}
				}
				else if(howManyStrings >= 2) {
					// firstString ends as the lowest touched string and secondString as the
					// highest. For touched strings 1, 2 and 4, the range is 1 to 4, which includes
					// untouched string 3.
					int firstString = -1;
					int secondString = -1;
					for(int i = 0; i < dotsGO.Length; i++) {
						if(stringsSwiped[i] != -1) {
							if(firstString == -1) {
								firstString = i;
							}					
							else {
								secondString = i;
							}
						}
					}
					
					// Strings inside the range commit their dot value and turn green or red
					// against the target. Strings outside are marked X and committed as -1.
					for(int i = 0; i < dotsGO.Length; i++) {
						if(i >= firstString && i <= secondString) {
							TapNote(i, dotsPressed[i]);
							stringsSwiped[i] = -1;
							if(rightTablature.strings[i] == dotsPressed[i]) {
								ColorizeString(1, i);
							}
							else {
								ColorizeString(4, i);
								WrongDot(i);
							}
						}
						else {
							ColorizeString(3, i);
							TapNote(i, -1);
						}					
						dotsPressed[i] = 0;
					}
					howManyStrings = 0;
					
					CheckResult();
				}
				
				howManyStrings = 0;
				for(int i = 0; i < dotsGO.Length; i++) {
					stringsSwiped[i] = -1;
				}
			}
		}
	}
	
	/// <summary>
	/// Resets the diagram for the target: every string shows "O" and white, every dot is hidden,
	/// and the collider heights depend on whether the target mutes that string.
	/// </summary>
	public void Present(TablatureNonChallenge targetTablature) {
		rightTablature = targetTablature;
		chordName.text = rightTablature.displayName;
		fretStarting = rightTablature.firstFret;
		
		for(int i = 0; i < dotsGO.Length; i++) {
			topLabels[i].text = "O";
			strings[i].color = StaticVariables.whiteString;
			dotsGO[i].SetActive(false);
			
			if(rightTablature.strings[i] == -1) {
				// The first and last strings get taller colliders than the inner ones. Muted
				// strings get shorter colliders in both cases.
				if(i == 0 || i == dotsGO.Length - 1) {
					colliders[i,0].size = new Vector3(240, 350, 1);
					colliders[i,1].size = new Vector3(300, 350, 1);
					colliders[i,2].size = new Vector3(300, 350, 1);
					colliders[i,3].size = new Vector3(300, 350, 1);
				}
				else {
					colliders[i,0].size = new Vector3(240, 60, 1);
					colliders[i,1].size = new Vector3(300, 60, 1);
					colliders[i,2].size = new Vector3(300, 60, 1);
					colliders[i,3].size = new Vector3(300, 60, 1);
				}
			}
			else {
				if(i == 0 || i == dotsGO.Length - 1) {
					colliders[i,0].size = new Vector3(240, 406, 1);
					colliders[i,1].size = new Vector3(300, 406, 1);
					colliders[i,2].size = new Vector3(300, 406, 1);
					colliders[i,3].size = new Vector3(300, 406, 1);
				}
				else {
					colliders[i,0].size = new Vector3(240, 118, 1);
					colliders[i,1].size = new Vector3(300, 118, 1);
					colliders[i,2].size = new Vector3(300, 118, 1);
					colliders[i,3].size = new Vector3(300, 118, 1);
				}
			}
		}
		
		// A chord starting at fret 0 or 1 shows the full top bar. A higher first fret hides the
		// bar and shows the fret number.
		if(rightTablature.firstFret <= 1) {
			topBarFull.SetActive(true);
			fret.SetActive(false);
		}
		else {
			topBarFull.SetActive(false);
			fret.SetActive(true);
			fretNumber.text = rightTablature.firstFret.ToString();
		}
	}
	
	/// <summary>
	/// Parent names other than "0" to "5" are ignored, so hits on objects outside the string
	/// colliders record nothing.
	/// </summary>
	void CheckHit(string objectParentTag, string objectTag) {
		switch(objectParentTag) {
			case "0":
				Click(0, objectTag);
				break;
			case "1":
				Click(1, objectTag);
				break;
			case "2":
				Click(2, objectTag);
				break;
			case "3":
				Click(3, objectTag);
				break;
			case "4":
				Click(4, objectTag);
				break;
			case "5":
				Click(5, objectTag);
				break;
		}
	}
	
	/// <summary>
	/// Maps collider names "0" to "3" to frets 1 to 4. Any other name stores 0.
	/// </summary>
	void Click(int stringTag, string objectTag) {
		clicked = true;
		
		int fingering = 0;
		switch(objectTag) {
			case "0":
				fingering = 1;
				break;
			case "1":
				fingering = 2;
				break;
			case "2":
				fingering = 3;
				break;
			case "3":
				fingering = 4;
				break;
		}
		
		stringsSwiped[stringTag] = fingering;
	}
	
	/// <summary>
	/// For a move (variance 1), this starts a second run that hides the dot, and waits 0.25 seconds
	/// before showing it at the new position. A removal (variance 2) is turned into a hide that
	/// also restores the "O" label.
	/// </summary>
	IEnumerator DisplayDot(bool willBeActive, int incomingIndex, Vector3 incomingVector, int dotVariance = 0) {
		GameObject currentDotGO = dotsGO[incomingIndex];
		
		if(dotVariance == 1 && willBeActive == true) {
			StartCoroutine(DisplayDot(false, incomingIndex, Vector3.zero, dotVariance));
			yield return new WaitForSeconds(0.25f);
		}
		else if(dotVariance == 2 && willBeActive == true) {
			willBeActive = false;
		}
		
		if(willBeActive == false) {
			currentDotGO.SetActive(false);
			if(dotVariance != 1) {
				topLabels[incomingIndex].text = "O";
			}
		}
		else {
			currentDotGO.SetActive(true);
			currentDotGO.transform.localScale = Vector3.one;
			currentDotGO.transform.position = incomingVector;
			currentDotGO.GetComponent<UISprite>().color = Color.white;
			topLabels[incomingIndex].text = string.Empty;
		}
	}
	
	/// <summary>
	/// Builds a tablature that sounds only the one string at the given fret, with every other
	/// string muted as -1.
	/// </summary>
	IEnumerator PlayNote(int incomingIndex, int fingering, int firstFret, float delay) {
		yield return new WaitForSeconds(delay);
		
		List<int> list = new List<int>{-1, -1, -1, -1, -1, -1};
		list[incomingIndex] = fingering;
		TablatureNonChallenge playTablature = new TablatureNonChallenge("  ", "  ", firstFret, list, false, false);
		
		if(OnPlaySynth != null) {
			OnPlaySynth(playTablature);
		}
	}
	
	void TapNote(int incomingIndex, int variance) {
		if(tapTablature.strings != null) {
			tapTablature.strings[incomingIndex] = variance;
		}	
	}
	
	/// <summary>
	/// 0 gives "O" with a white string. 1 and 2 give a green string. 3 gives "X" with a white
	/// string. 4 gives "X" with a red string.
	/// </summary>
	void ColorizeString(int variance, int incomingIndex) {		
		switch(variance) {
			case 0:
				for(int i = 0; i < 1; i++) {
					topLabels[incomingIndex].text = "O";			
				}			
				for(int i = 0; i < 1; i++) {
					strings[incomingIndex].color = StaticVariables.whiteString;
				}
				break;
			case 1:
			case 2:
				for(int i = 0; i < 1; i++) {
					strings[incomingIndex].color = StaticVariables.greenString;
				}
				break;
			case 3:
				for(int i = 0; i < 1; i++) {
					topLabels[incomingIndex].text = "X";
				}			
				for(int i = 0; i < 1; i++) {
					strings[incomingIndex].color = StaticVariables.whiteString;
				}
				break;
			case 4:
				for(int i = 0; i < 1; i++) {
					topLabels[incomingIndex].text = "X";
				}			
				for(int i = 0; i < 1; i++) {
					strings[incomingIndex].color = StaticVariables.redString;
				}
				break;
		}
	}
	
	void WrongDot(int incomingIndex) {
		UISprite dotSprite = dotsGO[incomingIndex].GetComponent<UISprite>();
		if(dotSprite != null) {
			dotSprite.color = Color.red;
			strings[incomingIndex].color = StaticVariables.redString;
		}
	}
	
	void CheckResult() {
		StartCoroutine(CheckTapAnswer());
	}
	
	/// <summary>
	/// Any string whose committed value differs from the target sets the flag and reddens that dot,
	/// which leads to the wrong-answer path after a further 0.5 seconds. Only a full match plays
	/// the target chord and raises OnCorrectAnswer.
	/// </summary>
	IEnumerator CheckTapAnswer() {
		yield return new WaitForSeconds(0.25f);

		bool isCorrect = false;
		
		for(int i = 0; i < rightTablature.strings.Length; i++) {
			if(rightTablature.strings[i] != tapTablature.strings[i]) {
				isCorrect = true;
				WrongDot(i);
			}
		}
		
		if(isCorrect) {
			ExplodeDots();
			yield return new WaitForSeconds(0.3f);
			yield return new WaitForSeconds(0.2f);
			
			if(OnWrongAnswer != null) {
				OnWrongAnswer();
			}
		}
		else {
			ExplodeDots();
			
			if(OnPlaySynth != null) {
				OnPlaySynth(rightTablature);
			}
			
			if(OnCorrectAnswer != null) {
				OnCorrectAnswer();
			}
		}
	}
	
	void ExplodeDots() {
		for(int i = 0; i < dotsGO.Length; i++) {
			dotsGO[i].SetActive(false);
		}
	}
	
	void CorrectAnimation() {
		// Indexes dotsGO with each dotAnimations index, so dotsGO must be at least as long as
		// dotAnimations.
		for(int i = 0; i < dotAnimations.Length; i++) {
			if(dotsGO[i].activeSelf) {
				dotAnimations[i].Play("Explode");
			}
		}
	}
	
	void WrongAnimation() {
		StartCoroutine (AnimationChecker("Shake"));
	}
	
	void ChangeAnimation(TablatureNonChallenge targetTablature) {
		rightTablature = targetTablature;
		StartCoroutine(AnimationChecker("Change"));
	}
	
	/// <summary>
	/// Stops any running diagram clip and waits two end-of-frame points before playing the named
	/// clip, so the new clip starts from a stopped state.
	/// </summary>
	IEnumerator AnimationChecker(string animationTrigger) {
		if(diagramAnimation.isPlaying) {
			diagramAnimation.Stop();
		}
		
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		diagramAnimation.Play(animationTrigger);
	}
	
	/// <summary>
	/// Applies the stored target to the diagram only when OnChangeChord fires, not when
	/// ChangeAnimation receives it.
	/// </summary>
	void ChangeChord() {
		Present(rightTablature);
	}
}
