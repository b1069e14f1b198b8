/*
 * Builds a note range from step offsets around a stored low/high voice range, and lays out one
 * pooled label per step across the play area with an alpha ramp that starts at 0.4. Initialize
 * must run first: it stores the height, creates or recycles the label pool and loads the range
 * from settings. GetNoteRange then fixes the lowest and highest notes and keeps the steps array,
 * which UpdateNoteRangeLabels turns into labels and into the cumulative RealSteps list. The
 * highlight and position queries index the labels in the order they were spawned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;

public class BreakOutNoteRange : MonoBehaviour
{
	/// <summary>
	/// Template that the pool clones; it is also switched off each time a clone is made.
	/// </summary>
	[SerializeField] private BreakOutNoteLabel noteRangeLabel;
	[SerializeField] private RectTransform noteLabelPoolParent;
	[SerializeField] private RectTransform highlight;
	[SerializeField] private Image highlightImage;

    /// <summary>
    /// Voice range that GetNoteRange anchors on; it is filled from settings in Initialize or by
    /// SetRangeManually.
    /// </summary>
    private int userLowestNote;
    private int userHighestNote;

    private ObjectPool<BreakOutNoteLabel> noteLabelPool;
    private List<BreakOutNoteLabel> noteLabels;

	private int lowestNote;
	private int highestNote;
	private int[] steps;
	private NoteRangeFrom rangeFrom;
	/// <summary>
	/// Absolute note of each label, rebuilt by UpdateLabels in label order.
	/// </summary>
	private List<int> realSteps;

	private float playAreaHeight;

	public int LowestNote
	{
		get { return lowestNote; }
	}

	public int HighestNote
	{
		get { return highestNote; }
	}

	public int[] Steps
	{
		get { return steps; }
	}

	public List<int> RealSteps
	{
		get { return realSteps; }
	}

	public void Initialize(float height)
	{
		playAreaHeight = height;
		realSteps = new List<int>();

		// On a repeat call the existing pool is kept and every shown label is returned to it,
		// instead of allocating a new pool.
		if (noteLabelPool != null && noteLabels != null)
			ClearNoteLabels();
		else
		{
			noteLabelPool = new ObjectPool<BreakOutNoteLabel>(GetBreakOutNoteLabel, 2);
			noteLabels = new List<BreakOutNoteLabel>();
		}

		UpdateRangeFromSettings();
    }

    /// <summary>
    /// Needs GetNoteRange to have set the steps first, because UpdateLabels spawns one label per
    /// entry of the steps array.
    /// </summary>
    public void UpdateNoteRangeLabels()
    {
        int numberOfLabels = highestNote - lowestNote + 1;

        UpdateLabels(numberOfLabels);
    }

    /// <summary>
    /// Создать звукоряд от указанного rangeFrom
    /// </summary>
    /// <param name="from">От какой из границ (Low, Middle, High) создавать динамический звукоряд.</param>
    /// <param name="steps">Из них будут высчиытваться границы и ноты нужного звукоряда, стартуя с указанной границы.</param>
    /// <param name="lowestNote">Нижняя сгенерированная граница шагов.</param>
    /// <param name="highestNote">Верхняя сгенерированная граница шагов.</param>
    public void GetNoteRange(NoteRangeFrom from, int[] steps, ref int lowestNote, ref int highestNote)
	{
		rangeFrom = from;
		this.steps = steps;

		int lowest;
		int highest;

		//step[0] - is always for moving "from"-note, so exclude it from calculations
		int firstStep = 0;
		int otherSteps = 0;

		// With an empty array both offsets stay 0, so for Low, Middle and High the range collapses
		// onto the anchor note.
		if (steps.Length > 0)
		{
			firstStep = steps[0];
			// For steps {2, 3, 4}, firstStep is 2 and otherSteps is 7.
			otherSteps = steps.Sum() - steps[0];
		}

		switch (from)
		{
			case NoteRangeFrom.Middle:
                // The sum is divided as integers before widening, so 60 and 71 give 65, not 65.5.
                float middle = (userLowestNote + userHighestNote) / 2;
                lowest = (int)middle + firstStep;
				highest = lowest + otherSteps;
				break;
			case NoteRangeFrom.High:
				// Example: userHighestNote 72 and steps {-2, -3, -4} give highest 70 and lowest
				// 65.
				highest = userHighestNote + firstStep;
				lowest = userHighestNote + otherSteps;
				break;
			case NoteRangeFrom.Low:
				// Example: userLowestNote 60 and steps {2, 3, 4} give lowest 62 and highest 67.
				lowest = userLowestNote + firstStep;
				highest = userLowestNote + otherSteps;
				break;

			default:
				lowest = userLowestNote;
				highest = userHighestNote;
				break;
		}
      
		// The results go both to the fields, read by UpdateLabels and the properties, and to the
		// caller's ref arguments.
		this.highestNote = highestNote = highest;
        this.lowestNote = lowestNote = lowest;
    }

    private void UpdateRangeFromSettings()
    {
        // Reads the stored voice limits; SetRangeManually can override them later, and either
        // source takes effect at the next GetNoteRange.
        userLowestNote = VoiceLowestMidi.Value;
        userHighestNote = VoiceHighestMidi.Value;
    }

    public void SetRangeManually(int lowest, int highest)
    {
        userLowestNote = lowest;
        userHighestNote = highest;
    }

    private void UpdateLabels(int numberOfLabels)
    {
		ClearNoteLabels();

		// The play area is split into one equal band per step; for example, height 600 and 4 steps
		// give bands of 150 and label centres at 75, 225, 375 and 525.
		float labelStepPositionY = playAreaHeight / steps.Length;
		float labelStepHalf = labelStepPositionY / 2;

		// halfSteps marks the middle label where the ramp may turn; for example, 6 steps give
		// halfSteps 3 and an alpha change of 0.2 per label.
		int halfSteps = steps.Length / 2;
		// Notes are accumulated from the highest note when counting from High, and from the lowest
		// note otherwise.
		int step = rangeFrom == NoteRangeFrom.High ? highestNote : lowestNote;
        Color labelColor = Color.white;
        labelColor.a = 0.4f;
        float alphaDecrease = 0.6f / halfSteps; // going from 0.4 to 1.0

	    realSteps.Clear();

	    for (int i = 0; i < steps.Length; i++)
	    {
		    if (i != 0)
		    {
				// steps[0] was already applied in GetNoteRange, so only the later steps move the
				// note; from Low with lowest 62 and steps {2, 3, 4} the labels read 62, 65, 69.
				step += steps[i];
		    }

			realSteps.Add(step);

		    BreakOutNoteLabel label = SpawnNoteRangeLabelFromPool(noteLabelPool);

			float labelPositionY = labelStepPositionY * (i + 1) - labelStepHalf;

		    string nameRamge = NoteNames.MidiNoteToNoteName(step, true, NoteNames.Convention.English);
            label.SetNoteName(nameRamge);
		    label.SetTextColor(labelColor);

		    // The sign flips only once the alpha has reached 1 and the loop is at or past the
		    // middle label, so from then on the alpha falls.
		    if (labelColor.a >= 1f && i >= halfSteps)
		    {
			    alphaDecrease *= -1; //setting step - decrease alpha
		    }

		    labelColor.a += alphaDecrease;

		    switch (rangeFrom)
		    {
			    case NoteRangeFrom.High:
				    // Counting from High mirrors the layout, so the first label sits at the far
				    // end: 525 instead of 75 in the four-step example.
				    label.SetPosition(playAreaHeight - labelPositionY);
				    break;

			    default:
				    label.SetPosition(labelPositionY);
				    break;
		    }
	    }
    }

	public void StartHighlight()
	{
		highlight.gameObject.SetActive(true);
	}

	public void HighlightNote(int noteIndex, float? time)
	{
		// Indices past the spawned labels are ignored; indices follow spawn order, which is also
		// the order of RealSteps.
		if (noteIndex >= noteLabels.Count)
			return;
		
		highlight.position = noteLabels[noteIndex].RectTransform.position;

		// With a time, the highlight fades in over half of it and back out over the other half;
		// without one, it fades in over 1 second and stays.
		if (time.HasValue)
		    highlightImage.DOFade(1, time.Value / 2).OnComplete(() => { highlightImage.DOFade(0, time.Value / 2); });
		else
		    highlightImage.DOFade(1, 1);
    }

	public void EndHighlight()
	{
		highlight.gameObject.SetActive(false);
		highlightImage.DOFade(0, 0.1f);
    }

	/// <summary>
	/// Returns the label's world-space y, the same world position HighlightNote moves the highlight
	/// to.
	/// </summary>
	public float GetNoteYPos(int noteIndex)
	{
		return noteLabels[noteIndex].RectTransform.position.y;
	}

    #region Pool Member

    private BreakOutNoteLabel GetBreakOutNoteLabel()
    {
        // The template is switched off before cloning and the clone is switched off again, so
        // pooled labels stay hidden until they are spawned.
        noteRangeLabel.gameObject.SetActive(false);
        BreakOutNoteLabel r = noteLabelPoolParent.InstantiateAndPrepare(noteRangeLabel);
        r.gameObject.SetActive(false);
        return r;
    }

    private BreakOutNoteLabel SpawnNoteRangeLabelFromPool(ObjectPool<BreakOutNoteLabel> pool)
    {
        BreakOutNoteLabel label = pool.Get();
        // Every spawned label is tracked so ClearNoteLabels can return it and the index-based
        // lookups can find it.
        noteLabels.Add(label);
        label.gameObject.SetActive(true);
        return label;
    }

    private void ClearNoteLabels()
    {
        for (int i = 0; i < noteLabels.Count; i++)
        {
            noteLabels[i].SetNoteName(string.Empty);
            noteLabels[i].gameObject.SetActive(false);
            noteLabelPool.Return(noteLabels[i]);
        }

        // Emptying the list keeps indices aligned with the next batch of spawned labels.
        noteLabels.Clear();
    }

    #endregion
}
