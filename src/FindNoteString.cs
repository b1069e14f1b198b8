/*
 * A touchable string split into equally spaced divisions, one per entry of noteList, spanning
 * LineTransform's width. While the pointer is held, Update maps the pointer's x to the nearest
 * division, snaps the indicator there and reports pitch changes to the level. On release, or on
 * exit while held, the chosen division is marked right or wrong against level.TargetPitch and
 * NoteChosen is sent. Input only takes effect while the level's state machine is in FindingNote.
 * UpdateStringSections must run before any position is computed, because it sets minX, maxX and
 * fretWidth.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class FindNoteString : FindNoteComponent, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    private const float HintDuration = 1.5f;
    private const float TimeBetweenNotePreview = 0.35f;

	public FindNoteIndicator NoteIndicator;
	public RectTransform LineTransform;
	public FindNoteStringHint StringHint;
	public RectTransform DivisionContainer;
	public FindNoteStringDivision DivisionPrefab;

    private Pool<FindNoteStringDivision> divisionPool;
    private List<FindNoteStringDivision> divisionList;

    /// <summary>
    /// Index into both noteList and divisionList for the current division. It stays -1 until
    /// Initialize's forced update sets it to 0.
    /// </summary>
    int pitchIndex= -1;
    private IEnumerator feedbackRoutine;
    private IEnumerator scalePreviewRoutine;
    private float elapsedTime;

    private float minX;
    private float maxX;
    private float fretWidth;

    private int fretCount;
    private StringState state = StringState.Invalid;
    private bool showOctave;
    private List<int> noteList;
    private System.Action scalePreviewFinishedCallback;

    public enum StringState
    {
        Invalid = -1,
        Idle = 0,
        Holding = 1
    }

    public StringState State
    {
        get { return state; }
        set
        {
			this.state = value;
			// The indicator is shown in every state except Invalid.
			NoteIndicator.gameObject.SetActive(this.state != StringState.Invalid);
        }
    }


	public bool CanFindNote
	{
		get
		{
			var state = level.GameFSM.ActiveState;
			return state == FindNoteLevel.CurrentState.FindingNote && state != null;
		}
	}

	public void Initialize(FindNoteLevel l, List<int> noteList, bool showOctave = false, System.Action scalePreviewFinishedCallback = null)
	{
        base.Initialize(l);
        this.noteList = noteList;
        this.showOctave = showOctave;
        this.scalePreviewFinishedCallback = scalePreviewFinishedCallback;

		this.divisionPool = new Pool<FindNoteStringDivision>(InstantiateDivision, 0, 0);
		this.divisionList = new List<FindNoteStringDivision>();

		// Order matters: the sections are measured first, since CreateStringDivisions places
		// divisions using minX and fretWidth.
		UpdateStringSections();
        CreateStringDivisions();
        UpdateNoteIndicatorPosition(true);

        // The indicator is hidden here, but setting State to Idle below reactivates it.
        NoteIndicator.gameObject.SetActive(false);
        StringHint.ShowHint(FindNoteStringHint.HintType.Hide, Vector3.zero);
        this.State = StringState.Idle;
	}

    public override void Reset()
    {
        this.State = StringState.Idle;
    }

    private FindNoteStringDivision InstantiateDivision()
    {
        return InstantiateExtensions.InstantiateAndPrepare(this.DivisionContainer, this.DivisionPrefab);
    }

    public void ShowHint(FindNoteStringHint.HintType h)
	{
		// The hint is placed over the current division, so pitchIndex must already be valid.
		var pos = this.divisionList[this.pitchIndex].GetComponent<RectTransform>().position;
        StringHint.transform.position = pos;
		this.StringHint.ShowHint(h, pos);
		// If a hint timer is already running, resetting its elapsed time extends the hint to a
		// full HintDuration rather than starting a second routine.
		if (this.feedbackRoutine != null)
		{
            this.elapsedTime = 0;
		}
		else
		{
			this.feedbackRoutine = this.ShowFeedbackRoutine();
			StartCoroutine(this.feedbackRoutine);
		}
	}

	public void HideHint()
	{
        StringHint.ShowHint(FindNoteStringHint.HintType.Hide, Vector3.zero);
        // Clears every highlight, then leaves only the current division marked as Playing.
        foreach (FindNoteStringDivision nse in this.divisionList)
		{
            nse.State = FindNoteStringDivision.StringDivisionState.Idle;
        }
        this.divisionList[this.pitchIndex].State = FindNoteStringDivision.StringDivisionState.Playing;
	}

    public void PlayScalePreview()
    {
        this.scalePreviewRoutine = PlayAllNotesInScaleRoutine();
        StartCoroutine(this.scalePreviewRoutine);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
		if (CanFindNote)
		{
        	// A press only moves Idle to Holding; Update then tracks the pointer each frame.
        	if (State == StringState.Idle)
        	{
            	State = StringState.Holding;
        	}
		}
    }

    public void OnPointerUp(PointerEventData eventData)
    {
		if (CanFindNote)
		{
            UpdateStringSections();
            UpdateNoteIndicatorPosition();
            ChooseNote();
		}
        // Release always returns to Idle, even when no note could be chosen.
        State = StringState.Idle;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Dragging off the string while holding commits the note under the last position, just as
        // a release would.
        if (State == StringState.Holding)
        {
            UpdateStringSections();
            UpdateNoteIndicatorPosition();
            ChooseNote();
        }
        State = StringState.Idle;
    }

	private void ChooseNote()
	{
		foreach (FindNoteStringDivision nse in this.divisionList)
		{
			nse.State = FindNoteStringDivision.StringDivisionState.Idle;
		}
		// Correctness compares the MIDI value stored at this division with the level's target
		// pitch.
		this.divisionList[this.pitchIndex].State = (level.TargetPitch == this.noteList[this.pitchIndex]) ? FindNoteStringDivision.StringDivisionState.SelectedRight : FindNoteStringDivision.StringDivisionState.SelectedWrong;
		level.NoteChosen(this.noteList[this.pitchIndex]);
	}

    public void Update()
	{
        if (State == StringState.Holding)
		{
            UpdateStringSections();
            UpdateNoteIndicatorPosition();
        }

		// The indicator is interactive only while the level is in FindingNote.
		NoteIndicator.SetEnabled(level.GameFSM.ActiveState == FindNoteLevel.CurrentState.FindingNote && level.GameFSM.ActiveState != null);
	}

    private void UpdateNoteIndicatorPosition(bool forceUpdate = false)
    {
        int newFretIndex;
        if (forceUpdate)
        {
            // start at the index 0
            newFretIndex = 0;
            this.pitchIndex = newFretIndex;

            foreach (FindNoteStringDivision nse in this.divisionList)
            {
                nse.State = FindNoteStringDivision.StringDivisionState.Idle;
            }
        }
        else
        {
            // find the position of the note based on the position touched
            float x = Mathf.Clamp(Input.mousePosition.x, minX, maxX);
            // Suppose minX is 100, maxX is 500 and there are 5 notes, so fretWidth is 100. A
            // pointer at x 260 gives 1.6, which rounds to index 2, and the indicator snaps to x
            // 300.
            newFretIndex = Mathf.RoundToInt((x - minX) / fretWidth);
        }

        Vector3 position = NoteIndicator.GetComponent<RectTransform>().position;
        position.x = (newFretIndex * fretWidth) + minX;
        NoteIndicator.transform.position = position;

        // The level is told about a new pitch only when the index changes, or on the frame the
        // mouse button goes down. Pressing on the already selected division therefore still
        // reports it.
        if ((pitchIndex != newFretIndex && forceUpdate == false) || Input.GetMouseButtonDown(0))
        {
            pitchIndex = newFretIndex;
            
            level.PitchChanged(noteList[pitchIndex], position);
            
            foreach (FindNoteStringDivision nse in this.divisionList)
            {
                nse.State = FindNoteStringDivision.StringDivisionState.Idle;
            }
            this.divisionList[this.pitchIndex].State = FindNoteStringDivision.StringDivisionState.Playing;
        }
    }

    private void CreateStringDivisions()
    {
        for (int i = 0; i < noteList.Count; i++)
        {
            FindNoteStringDivision division = this.divisionPool.Get();
            division.Initialize(EarPuzzleNote.PitchToNoteName(noteList[i], this.showOctave));
            Vector3 p = division.transform.position;
            // Divisions use the same minX + i * fretWidth formula as the indicator, so division i
            // lines up with index i.
            p.x = minX + (i * fretWidth);
            division.transform.position = p;

            divisionList.Add(division);
        }
    }

    private void UpdateStringSections()
    {
        // Multiplies the line's local width by the menu page's horizontal scale, so the width
        // matches the positions used for minX and maxX.
        var f = MenuPage<FindNoteMenuPage>.Instance.GetComponent<RectTransform>().localScale.x;
        var a = this.LineTransform.rect.width * f;
        // Notes sit on both ends of the line, so 5 notes span 4 gaps.
        fretCount = noteList.Count - 1;
        minX = this.LineTransform.position.x - a / 2;
        maxX = this.LineTransform.position.x + a / 2;
        fretWidth = a / fretCount;
    }

    private IEnumerator ShowFeedbackRoutine()
    {
        elapsedTime = 0;

        // Waits HintDuration, clears the routine handle so a new hint can start, then hides the
        // hint.
        while (elapsedTime < HintDuration)
        {
            elapsedTime += Time.smoothDeltaTime;
            yield return null;
        }
        this.feedbackRoutine = null;
        HideHint();
    }

	private IEnumerator PlayAllNotesInScaleRoutine()
	{
        // wait a bit before playing the scale
        yield return new WaitForSeconds(0.5f);

        int nextIndex = 0;

        // For each note, plays it, highlights its division, moves the indicator onto it and waits
        // TimeBetweenNotePreview before the next.
        for (; nextIndex < noteList.Count; ++nextIndex)
        {
            level.PlayMidiNote(noteList[nextIndex], Vector3.zero, Color.white, 1f, 1f, false);

            this.divisionList.ForEach(d => d.State = FindNoteStringDivision.StringDivisionState.Idle);
            this.divisionList[nextIndex].State = FindNoteStringDivision.StringDivisionState.Playing;

            Vector3 position = NoteIndicator.GetComponent<RectTransform>().position;
            position.x = this.divisionList[nextIndex].transform.position.x;
            NoteIndicator.transform.position = position;
            

            elapsedTime = 0;
            while (elapsedTime < TimeBetweenNotePreview)
            {
                elapsedTime += Time.smoothDeltaTime;
                yield return null;
            }
        }

        // After the last note, the callback runs. The string is then re-measured and the indicator
        // is forced back to index 0 with all divisions idle.
        if (this.scalePreviewFinishedCallback != null)
        {
            this.scalePreviewFinishedCallback();
        }
		
		this.scalePreviewRoutine = null;
        UpdateStringSections();
        UpdateNoteIndicatorPosition(true);
    }
}
