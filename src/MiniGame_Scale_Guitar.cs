/*
 * Drives a six-string guitar chord diagram for a tap mini-game. Present loads a target chord shape
 * and resets the strings, the dots and the fret marker. While a touch or mouse press is held,
 * FixedUpdate casts rays at a 6×5 grid of colliders and records the touched fret for each string
 * in stringsSwiped. On release, the last hit places or removes that string's dot. CheckResult
 * later compares the target shape with tapTablature, paints mismatched strings red and then plays
 * the diagram's Change animation.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using static MiniGame;

public class MiniGame_Scale_Guitar : MonoBehaviour {
	public UILabel chordName;
	public UISprite[] strings;
	public GameObject[] dotsGO;
	public GameObject fret;
	public UILabel fretNumber;
	public GameObject topBarFull;
	public Animation[] dotAnimations;
	public Animation diagramAnimation;
	private Camera mainCamera;
	private bool clicked;
	/// <summary>
	/// Indexed as [string, fret]. Start fills it from child paths
	/// "Colliders/&lt;string&gt;/&lt;fret&gt;", and those are the names that CheckHit and Click
	/// parse.
	/// </summary>
	private BoxCollider[,] colliders = new BoxCollider[6, 5];
	/// <summary>
	/// Kept between frames so the release branch in FixedUpdate can act on the collider that was
	/// hit last while the press was held.
	/// </summary>
	private RaycastHit hit;
	private int fretStarting;
	/// <summary>
	/// Holds the fret (1 to 5) from the latest press on each string, or 0 if the collider name was
	/// not "0" to "4".
	/// </summary>
	private int [] stringsSwiped = new int[6];
	private int [] dotsPressed = new int[6];
	private MiniGame.ChordShape rightTablature;
	private MiniGame.ChordShape tapTablature;
	private static Dictionary<string, int> QUALITY_TO_INT;
    private static Dictionary<string, int> KEY_TO_INT;
	
	void Start () {
		// Starts with -1 on all six strings.
		tapTablature = new MiniGame.ChordShape(string.Empty, string.Empty, 0, new List<int>() {-1, -1, -1, -1, -1, -1}, false, false);
		mainCamera = GameObject.Find("Root/UI Root/Camera").GetComponent<Camera>();
		
		for (int i = 0; i < 6; i++) {
			for (int j = 0; j < 5; j++) {
				colliders[i, j] = transform.Find("Container/Root/Colliders/"+i+"/"+j).GetComponent<BoxCollider>();
			}
		}
	}
	
	public void Init(MiniGameMain inst) {
	}
	
	public void Present(object chord) {
		MiniGame.ChordShape tab = (MiniGame.ChordShape)chord;
		
		if (chordName != null) {
			chordName.text = tab.displayName;
		}
		
		rightTablature = tab;
		
		fretStarting = tab.firstFret;
		
		for (int i = 0; i < 6; i++) {
			strings[i].color = MiniGame.whiteString;
			dotsGO[i].SetActive(false);
		}
		
		// A first fret of 0 or 1 shows the full top bar. A higher one shows the fret marker
		// instead, so firstFret 5 displays "5".
		if (tab.firstFret <= 1) {
			topBarFull.SetActive(true);
			fret.SetActive(false);
		} else {
			topBarFull.SetActive(false);
			fret.SetActive(true);
			fretNumber.text = tab.firstFret.ToString();
		}
	}
	
	void FixedUpdate() {
		if (MiniGameMain.gameType != MiniGame.Content.Scale_Tap || MiniGameMenus.IsAnyMenuActive) {
			return;
		}
		
		// Touches take precedence over the mouse. Each touch's raycast overwrites hit, so the last
		// touch listed decides what happens on release.
		if (Input.touchCount > 0) {
			if (mainCamera != null) {
				for (int i = 0; i < Input.touchCount; i++) {
					Ray ray = mainCamera.ScreenPointToRay(Input.GetTouch(i).position);
					if (Physics.Raycast(ray, out hit)) {
						CheckHit(hit.collider.transform.parent.name, hit.collider.transform.name);
					}
				}
			}
		} else if (Input.GetMouseButton(0)) {
			if (mainCamera != null) {
				Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
				if (Physics.Raycast(ray, out hit)) {
					CheckHit(hit.collider.transform.parent.name, hit.collider.transform.name);
				}
			}
		} else {
			// Runs once per press, because clicked is cleared straight away.
			if (clicked) {
				clicked = false;
				
				string hitString = string.Empty;
				
				if (hit.collider != null && hit.collider.transform.parent != null) {
					hitString = hit.collider.transform.parent.name;
					
					int fretToInt = 0;
					int.TryParse(hitString, out fretToInt);
					
					// TryParse leaves 0 when it fails, so a parent name that is not a number maps
					// to string 0.
					if (fretToInt >= 0 && fretToInt <= 5) {
						int colliderCondition = 0;
						
						// Tapping the exact spot where this string's dot already sits gives
						// condition 2, which hides the dot and zeroes dotsPressed. Any other spot
						// moves the dot there and copies the fret from stringsSwiped.
						if (dotsGO[fretToInt].activeSelf && dotsGO[fretToInt].transform.position == hit.collider.transform.position) {
							colliderCondition = 2;
						} else {
							colliderCondition = 0;
						}
						
						if (colliderCondition != 2) {
							dotsPressed[fretToInt] = stringsSwiped[fretToInt];
						} else {
							dotsPressed[fretToInt] = 0;
						}
						
						StartCoroutine(DisplayDot(true, fretToInt, hit.collider.transform.position, colliderCondition));
						
						int wantedFret = 0;
						// The collider name plus one is the fret, so collider "2" gives fret 3.
						int.TryParse(hit.collider.name, out wantedFret);
						
						if (colliderCondition == 0) {
							StartCoroutine(PlayNote(fretToInt, wantedFret+1, fretStarting, 0));
						}
					}
				}
			}
		}
		
	}
	
	/// <summary>
	/// Only the parent names "0" to "5" reach Click. Other hits are ignored and leave clicked
	/// unchanged.
	/// </summary>
	private void CheckHit(string hitString, string hitSubString) {
		switch (hitString) {
			case "0":
				Click(0, hitSubString);
				break;
			case "1":
				Click(1, hitSubString);
				break;
			case "2":
				Click(2, hitSubString);
				break;
			case "3":
				Click(3, hitSubString);
				break;
			case "4":
				Click(4, hitSubString);
				break;
			case "5":
				Click(5, hitSubString);
				break;
		}
	}
	
	private void Click(int stringInt, string hitSubString) {
		clicked = true;
		int wantedFret = 0;
		switch (hitSubString) {
			case "0":
				wantedFret = 1;
				break;
			case "1":
				wantedFret = 2;
				break;
			case "2":
				wantedFret = 3;
				break;
			case "3":
				wantedFret = 4;
				break;
			case "4":
				wantedFret = 5;
				break;
		}
		
		stringsSwiped[stringInt] = wantedFret;
	}
	
	IEnumerator DisplayDot(bool active, int stringFret, Vector3 hit, int stateCondition = 0) {
		GameObject dot = dotsGO[stringFret];
		// A zero wait still defers the dot change until a later frame.
		yield return new WaitForSeconds(0);
		
		// Condition 2 always hides the dot, whatever active says.
		if (stateCondition == 2 && active) {
			active = false;
		}
		
		if (!active) {
			dot.SetActive(false);
		} else {
			dot.SetActive(true);
			dot.transform.localScale = Vector3.one;
			dot.transform.position = hit;
			dot.GetComponent<UISprite>().color = MiniGame.whiteDot;
		}
		
	}
	
	IEnumerator PlayNote(int stringInt, int fret, int primaryFret, float delayToPlay) {
		yield return new WaitForSeconds (delayToPlay);
	}
	
	private void WrongDot(int stringInt) {
		UISprite dotSprite = dotsGO[stringInt].GetComponent<UISprite>();
		if (dotSprite != null) {
			dotSprite.color = Color.red;
			strings[stringInt].color = MiniGame.redString;
		}
	}

	public void CheckResult() {
		StartCoroutine(CheckTapAnswer());
	}
	
	IEnumerator CheckTapAnswer() {
		yield return new WaitForSeconds(0.25f);
		
		bool isEqual = false;
		// tapTablature.strings must have at least as many entries as rightTablature.strings. Each
		// mismatch paints that string's dot and string red.
		for (int i = 0; i < rightTablature.strings.Length; i++) {
    		if (rightTablature.strings[i] != tapTablature.strings[i]) {
				isEqual = true;
				WrongDot(i);
			}
    	}
		if (isEqual) { 
			ExplodeDots();
			yield return new WaitForSeconds(0.3f);
		}
		
		yield return new WaitForSeconds(0.2f);
		
		yield return new WaitForSeconds(0.3f);
		
		// The total delay before Change is 0.75 s when every string matches and 1.05 s otherwise.
		ChangeAnimation();
	}
	
	void ExplodeDots() {
		for (int i = 0; i < 6; i++) {
			dotsGO[i].SetActive(false);
		}
	}
	
	public void CorrectAnimation() {
		for (int i = 0; i < dotAnimations.Length; i++) {
			// dotAnimations is indexed in step with dotsGO, so dotsGO needs at least as many
			// entries.
			if (dotsGO[i].activeSelf) {
				dotAnimations[i].Play("Explode");
			}
		}
	}
	
	public void WrongAnimation() {
		diagramAnimation.Play("Shake");
	}
	
	public void ChangeAnimation() {
		StartCoroutine(ChangeAnimationChecker());
	}
	
	IEnumerator ChangeAnimationChecker() {
		// A running Shake or Change is stopped, and three frames pass before Change starts.
		if (diagramAnimation.isPlaying) {
			diagramAnimation.Stop();
		}
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		diagramAnimation.Play("Change");
	}
	
	void ChangeChord() {
		
	}
	
	public void Highlight(int sTog, float highTgo) {
		Debug.Log("No implementation");
	}
}
