using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

/// <summary>
/// This class is the main class of the mode.
/// </summary>
public class MiniGame_Tap : MonoBehaviour
{
    /// <summary>
    /// Delegate for playing a synth
    /// </summary>
    /// <param name="tabToPlay">Tablature to play</param>
    public delegate void SynthPlay(MiniGame.ChordShape tabToPlay);
    /// <summary>
    /// Event for launching the playing of a synth
    /// </summary>
    public static event SynthPlay OnPlaySynth;

    /// <summary>
    /// Delegate for calling methods when the user gets the right or the wrong chord
    /// </summary>
    public delegate void Answer();
    /// <summary>
    /// Event for when the user get the right chord
    /// </summary>
    public static event Answer OnCorrectAnswer;

    /// <summary>
    /// Event for when the user get the wrong chord
    /// </summary>
    public static event Answer OnWrongAnswer;

    #region Editor Variables

    /// <summary>
    /// Game Object for the chord's name
    /// </summary>
    public UILabel chordName;

    /// <summary>
    /// Game Objects for the top Labels
    /// </summary>
    public UILabel[] topLabels;

    /// <summary>
    /// Game Objects for the strings
    /// </summary>
    public UISprite[] strings;

    /// <summary>
    /// Game Objects for the dots
    /// </summary>
    public GameObject[] dotsGO;

    /// <summary>
    /// Game Object for the fret
    /// </summary>
    public GameObject fret;

    /// <summary>
    /// Game Object for The number on the fret
    /// </summary>
    public UILabel fretNumber;

    /// <summary>
    /// Game Object for the big top bar.
    /// </summary>
    public GameObject topBarFull;

    /// <summary>
    /// Animations for the dots
    /// </summary>
    public Animation[] dotAnimations;

    /// <summary>
    /// Animation for the diagram.
    /// </summary>
    public Animation diagramAnimation;

    #endregion

    /// <summary>
    /// Colliders in the string when user needs to Tap.
    /// </summary>
    private BoxCollider[,] colliders = new BoxCollider[6, 4];

    /// <summary>
    /// The strings where the user has touched.
    /// </summary>
    private int[] stringsSwiped = new int[6];

    /// <summary>
    /// Array for the dots the user has pushed.
    /// </summary>
    private int[] dotsPressed = new int[6];

    /// <summary>
    /// Wether the user has touched the MiniGame or not.
    /// </summary>
    private bool clicked = false;

    /// <summary>
    /// How many strings the user has touched.
    /// </summary>
    private int howManyStrings = 0;

    /// <summary>
    /// Wether this is the present screen or not.
    /// </summary>
    private bool isPresentScreen = false;

    /// <summary>
    /// The the main camera.
    /// </summary>
    private Camera mainCamera;

    /// <summary>
    /// The hitting information if the user touches a collider.
    /// </summary>
    private RaycastHit hit;

    /// <summary>
    /// Fret where the tablature starts to show.
    /// </summary>
    private int fretStarting = 0;

    /// <summary>
    /// Tablature that needs to be played on the guitar.
    /// </summary>
    private MiniGame.ChordShape rightTablature;

    /// <summary>
    /// Tablature that the user has generated on the guitar.
    /// </summary>
    private MiniGame.ChordShape tapTablature;

    /// <summary>
    /// Awake is called when the script instance is being loaded.
    /// </summary>
    private void Awake()
    {
        mainCamera = GameObject.Find("Root/UI Root/Camera").GetComponent<Camera>();
        // Every string starts at -1, which this class treats as a string that is not played. The
        // six entries match the six rows of colliders, stringsSwiped and dotsPressed.
        tapTablature = new MiniGame.ChordShape(string.Empty, string.Empty, 0, new List<int> { -1, -1, -1, -1, -1, -1 }, false, false);

        // Each string j has four colliders named 0 to 3 under Colliders/j. The collider array is
        // fixed at 6 by 4, so dotsGO must not hold more than six entries.
        for (int j = 0; j < dotsGO.Length; j++)
        {
            for (int i = 0; i < 4; i++)
            {
                colliders[j, i] = transform.Find("Root/Animation/Colliders/" + j + "/" + i).GetComponent<BoxCollider>();
            }
        }

        // -1 marks a string not touched during the current gesture. Update relies on this to count
        // the touched strings.
        for (int i = 0; i < dotsGO.Length; i++)
        {
            stringsSwiped[i] = -1;
        }

        // These events are static, so the handlers stay attached after this object is gone unless
        // OnDestroy removes them.
        MiniGame2_TapChord.OnChangeTablature += ChangeAnimation;
        MiniGame2_TapChord.OnCorrectAnswer += CorrectAnimation;
        MiniGame2_TapChord.OnWrongAnswer += WrongAnimation;
        MiniGameAnimationCaller.OnChangeChord += ChangeChord;
    }

    /// <summary>
    /// Start is called just before any of the Update methods is called the first time.
    /// </summary>
    private void Start()
    {
        // The present screen listens only to the present menu. It drops the four gameplay
        // subscriptions made in Awake, and OnDestroy then removes just the present one.
        if (isPresentScreen)
        {
            MiniGamePresentMenu.OnPresentTablature += Present;

            MiniGame2_TapChord.OnChangeTablature -= ChangeAnimation;
            MiniGame2_TapChord.OnCorrectAnswer -= CorrectAnimation;
            MiniGame2_TapChord.OnWrongAnswer -= WrongAnimation;
            MiniGameAnimationCaller.OnChangeChord -= ChangeChord;
        }
    }

    /// <summary>
    /// OnDestroy is called when the MonoBehaviour will be destroyed.
    /// </summary>
    private void OnDestroy()
    {
        // Removes the set of subscriptions chosen in Start, so the static events never call into a
        // destroyed object.
        if (!isPresentScreen)
        {
            MiniGame2_TapChord.OnChangeTablature -= ChangeAnimation;
            MiniGame2_TapChord.OnCorrectAnswer -= CorrectAnimation;
            MiniGame2_TapChord.OnWrongAnswer -= WrongAnimation;
            MiniGameAnimationCaller.OnChangeChord -= ChangeChord;
        }
        else
        {
            MiniGamePresentMenu.OnPresentTablature -= Present;
        }
    }

    /// <summary>
    /// Update is called every frame, if the MonoBehaviour is enabled.
    /// </summary>
    private void Update()
    {
        // No touch is recorded outside the tap mode or while any menu is open.
        if (MiniGameMain.gameType != MiniGame.Content.Chord_Tap || MiniGameMenus.IsAnyMenuActive)
        {
            return;
        }

        // Touches take priority over the mouse. Every touch is raycast each frame, so several
        // fingers or one dragged finger can mark several strings in one gesture.
        if (Input.touchCount > 0)
        {
            // Check if we touch or click in a defined area
            if (mainCamera != null)
            {
                for (int i = 0; i < Input.touchCount; i++)
                {
                    var ray = mainCamera.ScreenPointToRay(Input.GetTouch(i).position);
                    if (Physics.Raycast(ray, out hit))
                    {
                        // A collider's parent name is its string index and its own name is its dot
                        // index. The last hit stays in the field and is read again on release.
                        CheckHit(hit.collider.transform.parent.name, hit.collider.transform.name);
                    }
                }
            }
        }
        else if (Input.GetMouseButton(0))
        {
            if (mainCamera != null)
            {
                var ray = mainCamera.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out hit))
                {
                    CheckHit(hit.collider.transform.parent.name, hit.collider.transform.name);
                }
            }
        }
        else
        {
            // If we have not pressed/clicked, we reset variables.
            if (clicked)
            {
                // A release is handled once per gesture. The number of touched strings decides
                // between a single tap (one string) and a strum (two or more).
                clicked = false;
                for (int i = dotsGO.Length - 1; i >= 0; i--)
                {
                    if (stringsSwiped[i] != -1)
                        howManyStrings++;
                }

                // One touched string is a tap. It places, moves or removes that string's dot and
                // plays its note, but the answer is not checked.
                if (howManyStrings == 1)
                {
                    howManyStrings = 0;
                    string objectHit = string.Empty;
                    // The hit from the last frame of contact decides which string and dot were
                    // tapped.
                    if (hit.collider != null && hit.collider.transform.parent != null)
                    {
                        objectHit = hit.collider.transform.parent.name;

                        int objectHitInt;
                        int.TryParse(objectHit, out objectHitInt);

                        bool wasThereADot = false;

                        if (objectHitInt >= 0 && objectHitInt <= dotsGO.Length - 1)
                        {
                            wasThereADot = dotsGO[objectHitInt].activeSelf;
                            // dotKind 0 means there is no dot on this string yet. 1 means a dot
                            // elsewhere on the string, which moves. 2 means the dot itself was
                            // tapped, which removes it.
                            var dotKind = 0;
                            if (wasThereADot)
                            {
                                if (dotsGO[objectHitInt].transform.position == hit.collider.transform.position)
                                {
                                    dotKind = 2;
                                }
                                else
                                {
                                    dotKind = 1;
                                }
                            }
                            else
                            {
                                dotKind = 0;
                            }

                            // dotsPressed holds fret 1 to 4 for this string, or 0 after a removal,
                            // which leaves the string open for the next strum.
                            if (dotKind != 2)
                                dotsPressed[objectHitInt] = stringsSwiped[objectHitInt];
                            else
                                dotsPressed[objectHitInt] = 0;

                            StartCoroutine(DisplayDot(true, objectHitInt, hit.collider.transform.position, dotKind));

                            int stringHitInt = 0;
                            // Dot names 0 to 3 become frets 1 to 4, the same mapping Click uses.
                            int.TryParse(hit.collider.name, out stringHitInt);

                            // A moved dot sounds 0.25 s later, matching the wait in DisplayDot
                            // while the old dot is hidden. A removed dot plays nothing.
                            if (dotKind == 0)
                            {
                                StartCoroutine(PlayNote(objectHitInt, stringHitInt + 1, fretStarting, 0.0f));
                            }
                            else if (dotKind == 1)
                            {
                                StartCoroutine(PlayNote(objectHitInt, stringHitInt + 1, fretStarting, 0.25f));
                            }
                        }
                    }
                }
                else if (howManyStrings >= 2)
                {
                    // firstString ends as the lowest touched index and lastString as the highest.
                    // With two or more touched strings, lastString is always set. Example:
                    // touching strings 1 and 4 gives a strum range of 1 to 4.
                    int firstString = -1;
                    int lastString = -1;

                    for (int i = 0; i < dotsGO.Length; i++)
                    {
                        if (stringsSwiped[i] != -1)
                        {
                            if (firstString == -1)
                                firstString = i;
                            else
                                lastString = i;
                        }
                    }

                    // Strings inside the range count as strummed even if the finger skipped them,
                    // and they sound open unless a dot was placed. Strings outside the range are
                    // recorded as -1 and marked X.
                    for (int i = 0; i < dotsGO.Length; i++)
                    {
                        if (i >= firstString && i <= lastString)
                        {
                            TapNote(i, dotsPressed[i]);
                            stringsSwiped[i] = -1;

                            // Each strummed string is coloured at once. The whole tablature is
                            // compared later in CheckTapAnswer.
                            if (rightTablature.strings[i] == dotsPressed[i])
                            {
                                ColorizeString(1, i);
                            }
                            else
                            {
                                ColorizeString(4, i);
                                WrongDot(i);
                            }
                        }
                        else
                        {
                            ColorizeString(3, i);
                            TapNote(i, -1);
                        }
                        // Every string goes back to open, so dots placed before this strum do not
                        // carry into the next one.
                        dotsPressed[i] = 0;

                    }

                    howManyStrings = 0;
                    // The whole tapTablature is checked, including the strings outside the strum
                    // range.
                    CheckResult();
                }

                // Reset for every outcome, including a release where no string was counted.
                howManyStrings = 0;
                for (int i = 0; i < dotsGO.Length; i++)
                {
                    stringsSwiped[i] = -1;
                }
            }
        }
    }

    /// <summary>
    /// Method that presents the tablature on the present screen.
    /// </summary>
    /// <param name="myTablature">Tablature to present.</param>
    public void Present(MiniGame.ChordShape myTablature)
    {
        // Resets all six strings to white, open and without a dot, then sizes the colliders from
        // the target chord.
        rightTablature = myTablature;
        chordName.text = rightTablature.displayName;
        fretStarting = rightTablature.firstFret;

        for (int i = 0; i < dotsGO.Length; i++)
        {
            topLabels[i].text = "O";
            strings[i].color = MiniGame.whiteString;
            dotsGO[i].SetActive(false);

            // Strings muted in the target chord (-1) get shorter colliders: 350 instead of 406
            // high on the outer strings, and 60 instead of 118 on the inner ones. The first
            // collider of each string is 240 wide instead of 300.
            if (rightTablature.strings[i] == -1)
            {
                if (i == 0 || i == dotsGO.Length - 1)
                {
                    colliders[i, 0].size = new Vector3(240, 350, 1);
                    colliders[i, 1].size = new Vector3(300, 350, 1);
                    colliders[i, 2].size = new Vector3(300, 350, 1);
                    colliders[i, 3].size = new Vector3(300, 350, 1);
                }
                else
                {
                    colliders[i, 0].size = new Vector3(240, 60, 1);
                    colliders[i, 1].size = new Vector3(300, 60, 1);
                    colliders[i, 2].size = new Vector3(300, 60, 1);
                    colliders[i, 3].size = new Vector3(300, 60, 1);
                }
            }
            else
            {
                if (i == 0 || i == dotsGO.Length - 1)
                {
                    colliders[i, 0].size = new Vector3(240, 406, 1);
                    colliders[i, 1].size = new Vector3(300, 406, 1);
                    colliders[i, 2].size = new Vector3(300, 406, 1);
                    colliders[i, 3].size = new Vector3(300, 406, 1);
                }
                else
                {
                    colliders[i, 0].size = new Vector3(240, 118, 1);
                    colliders[i, 1].size = new Vector3(300, 118, 1);
                    colliders[i, 2].size = new Vector3(300, 118, 1);
                    colliders[i, 3].size = new Vector3(300, 118, 1);
                }
            }
        }

        // A first fret of 0 or 1 shows the full top bar. A higher first fret hides the bar and
        // shows the fret number instead.
        if (rightTablature.firstFret <= 1)
        {
            topBarFull.SetActive(true);
            fret.SetActive(false);
        }
        else
        {
            topBarFull.SetActive(false);
            fret.SetActive(true);
            fretNumber.text = rightTablature.firstFret.ToString();
        }
    }

    /// <summary>
    /// Method that checks on a string is being touched.
    /// </summary>
    /// <param name="parentName">Name of the collider's parent (number of string)</param>
    /// <param name="colliderName">Name of Collider (number of dot)</param>
    private void CheckHit(string parentName, string colliderName)
    {
        // Only parents named 0 to 5 are strings. Hits on any other collider are ignored.
        switch (parentName)
        {
            case "0":
                Click(0, colliderName);
                break;
            case "1":
                Click(1, colliderName);
                break;
            case "2":
                Click(2, colliderName);
                break;
            case "3":
                Click(3, colliderName);
                break;
            case "4":
                Click(4, colliderName);
                break;
            case "5":
                Click(5, colliderName);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Method that keeps track on which string has the user touched.
    /// </summary>
    /// <param name="stringNumber">Number of string.</param>
    /// <param name="dotName">Number of dot.</param>
    private void Click(int stringNumber, string dotName)
    {
        // Collider names 0 to 3 are stored as frets 1 to 4. Any other name leaves 0, which records
        // the string as touched but open. Only the last dot touched on a string in one gesture is
        // kept.
        clicked = true;
        var dotTouched = 0;
        switch (dotName)
        {
            case "0":
                dotTouched = 1;
                break;
            case "1":
                dotTouched = 2;
                break;
            case "2":
                dotTouched = 3;
                break;
            case "3":
                dotTouched = 4;
                break;
            default:
                break;
        }

        stringsSwiped[stringNumber] = dotTouched;
    }

    #region Logic

    /// <summary>
    /// Method tha plays only a dot or two.
    /// </summary>
    /// <param name="display">If we are displaying the dots, or turning them off</param>
    /// <param name="dotNumber">Number of dot</param>
    /// <param name="position">Position of dot</param>
    /// <param name="dotKind">0 for a new dot, 1 for a dot moved on its string, 2 for the dot already there. Default is 0.</param>
    /// <returns>Nada.</returns>
    private IEnumerator DisplayDot(bool display, int dotNumber, Vector3 position, int dotKind = 0)
    {
        var dot = dotsGO[dotNumber];

        // If the dot moves on its string, the old one is turned off first.
        if (dotKind == 1 && display)
        {
            // The hide uses kind 1, so the top label is not reset to O. The dot is shown at its
            // new place after the wait.
            StartCoroutine(DisplayDot(false, dotNumber, Vector3.zero, dotKind));
            yield return new WaitForSeconds(0.25f);
        }

        // Tapping the existing dot removes it and puts the O label back.
        if (dotKind == 2 && display)
        {
            display = false;
        }

        // Turn off or turn on the dot.
        if (display == false)
        {
            dot.SetActive(false);
            if (dotKind != 1)
            {
                topLabels[dotNumber].text = "O";
            }
        }
        else
        {
            dot.SetActive(true);
            dot.transform.localScale = Vector3.one;
            dot.transform.position = position;
            dot.GetComponent<UISprite>().color = MiniGame.whiteDot;
            // A fretted string shows no top label.
            topLabels[dotNumber].text = string.Empty;
        }
    }

    /// <summary>
    /// Method that plays one note after some time it is hitted.
    /// </summary>
    /// <param name="stringNumber">Number of String</param>
    /// <param name="noteFret">Number of Fret</param>
    /// <param name="firstFret">First Fret</param>
    /// <param name="delay">Time to wait before playing a note in seconds.</param>
    /// <returns>Nada</returns>
    private IEnumerator PlayNote(int stringNumber, int noteFret, int firstFret, float delay)
    {
        yield return new WaitForSeconds(delay);
        // Only the tapped string sounds, and the other five stay at -1. Example: string 2 at fret
        // 3 gives -1, -1, 3, -1, -1, -1.
        List<int> tempChord = new List<int> { -1, -1, -1, -1, -1, -1 };
        tempChord[stringNumber] = noteFret;

        MiniGame.ChordShape dotToPlay = new MiniGame.ChordShape("  ", "  ", firstFret, tempChord, false, false);

        if (OnPlaySynth != null)
        {
            OnPlaySynth(dotToPlay);
        }
    }

    /// <summary>
    /// Method that marks a dot as touched it was touched by the user.
    /// </summary>
    /// <param name="stringNumber">Number of String.</param>
    /// <param name="dotValue">Dot pressed on the string</param>
    private void TapNote(int stringNumber, int dotValue)
    {
        if (tapTablature.strings != null)
        {
            tapTablature.strings[stringNumber] = dotValue;
        }
    }

    /// <summary>
    /// Method that colorize all the dot according to if the user hit the correct dot or not.
    /// </summary>
    /// <param name="state">State of Colorizing</param>
    /// <param name="stringNumber">Number of String.</param>
    private void ColorizeString(int state, int stringNumber)
    {
        // State 0 resets to white with O. States 1 and 2 colour the string green and leave the
        // label. State 3 marks a muted string with a white X. State 4 marks a wrong string with a
        // red X.
        switch (state)
        {
            case 0:
                topLabels[stringNumber].text = "O";
                strings[stringNumber].color = MiniGame.whiteString;
                break;
            case 1:
            case 2:
                strings[stringNumber].color = MiniGame.greenString;
                break;
            case 3:
                topLabels[stringNumber].text = "X";
                strings[stringNumber].color = MiniGame.whiteString;
                break;
            case 4:
                topLabels[stringNumber].text = "X";
                strings[stringNumber].color = MiniGame.redString;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Method that colorize a dot in red (because it was the wrong dot).
    /// </summary>
    /// <param name="dotNumber">Number of dot.</param>
    private void WrongDot(int dotNumber)
    {
        // Paints both the dot and its string red.
        var dot = dotsGO[dotNumber].GetComponent<UISprite>();
        if (dot != null)
        {
            dot.color = Color.red;
            strings[dotNumber].color = MiniGame.redString;
        }
    }

    #endregion

    #region Animations and Logic Checker

    /// <summary>
    /// Method for checking how the user scored in the mode.
    /// </summary>
    private void CheckResult()
    {
        StartCoroutine(CheckTapAnswer());
    }

    /// <summary>
    /// Enumerator method for delaying checking the answer.
    /// </summary>
    /// <returns>Null.</returns>
    private IEnumerator CheckTapAnswer()
    {
        // The 0.25 s wait lets the per-string colours show before the result is judged.
        yield return new WaitForSeconds(0.25f);
        bool wrongAnswer = false;

        // Any difference makes the answer wrong, including a string that should be muted but was
        // strummed. Each differing string is painted red.
        for (int i = 0; i < rightTablature.strings.Length; i++)
        {
            if (rightTablature.strings[i] != tapTablature.strings[i])
            {
                wrongAnswer = true;
                WrongDot(i);
            }
        }

        // On a wrong answer the dots vanish and OnWrongAnswer fires 0.5 s later. On a right answer
        // the target chord plays and OnCorrectAnswer fires at once.
        if (wrongAnswer)
        {
            ExplodeDots();
            yield return new WaitForSeconds(0.3f);
            yield return new WaitForSeconds(0.2f);

            if (OnWrongAnswer != null)
            {
                OnWrongAnswer();
            }
        }
        else
        {
            ExplodeDots();
            if (OnPlaySynth != null)
            {
                OnPlaySynth(rightTablature);
            }

            if (OnCorrectAnswer != null)
            {
                OnCorrectAnswer();
            }
        }
    }

    /// <summary>
    /// Method for exploding a dot.
    /// </summary>
    private void ExplodeDots()
    {
        for (int i = 0; i < dotsGO.Length; i++)
        {
            dotsGO[i].SetActive(false);
        }
    }

    /// <summary>
    /// Method for displaying the right animation if the user got the correct answer.
    /// </summary>
    private void CorrectAnimation()
    {
        for (int i = 0; i < dotAnimations.Length; i++)
        {
            if (dotsGO[i].activeSelf)
            {
                dotAnimations[i].Play("Explode");
            }
        }
    }

    /// <summary>
    /// Method for displaying the wrong animation.
    /// </summary>
    private void WrongAnimation()
    {
        StartCoroutine(AnimationChecker("Shake"));
    }

    /// <summary>
    /// Method for calling the change animation when a new tablature is generated.
    /// </summary>
    /// <param name="myTablature">New Tablature</param>
    private void ChangeAnimation(MiniGame.ChordShape myTablature)
    {
        // The new target is stored before the Change clip starts. ChangeChord later draws whatever
        // is stored here.
        rightTablature = myTablature;
        StartCoroutine(AnimationChecker("Change"));
    }

    /// <summary>
    /// Enumerator method for checking animation and preventing bugs.
    /// </summary>
    /// <param name="whichAnimation">Animation we want to play</param>
    /// <returns>Null</returns>
    private IEnumerator AnimationChecker(string whichAnimation)
    {
        // Stops any running diagram clip and waits two frame ends, so the next clip starts from a
        // stopped state rather than on top of the old one.
        if (diagramAnimation.isPlaying)
        {
            diagramAnimation.Stop();
        }

        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();
        diagramAnimation.Play(whichAnimation);
    }

    /// <summary>
    /// Method to change the chord.
    /// </summary>
    private void ChangeChord()
    {
        // Draws the diagram for the target stored by ChangeAnimation.
        Present(rightTablature);
    }

    #endregion
}
