/*
 * Shows a saved vocal range beside a newly measured one as two vertical bars on a shared scale.
 * Show stores the new bounds, reads the old ones from PrivarenSettings, then sizes and positions
 * both bars and writes their note labels. The shared scale maps the span from the lowest to the
 * highest of all four notes onto one fixed height.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class VoiceRangePreviousResults : MonoBehaviour
{
    [SerializeField] private RectTransform oldVocalRangeRect;
    [SerializeField] private RectTransform newVocalRangeRect;
    [SerializeField] private Text oldNoteLow;
    [SerializeField] private Text oldNoteHigh;
    [SerializeField] private Text newNoteLow;
    [SerializeField] private Text newNoteHigh;
    [SerializeField] private Text topLabel;
    
    /// <summary>
    /// Filled with the new low note name first, then the new high note name.
    /// </summary>
    private const string topLabelText = "{0}-{1}!";
    
    private int newMin = 0;
    private int newMax = 0;
    private int oldMin = 0;
    private int oldMax = 0;

    /// <summary>
    /// Height that the combined span of both ranges is stretched to.
    /// </summary>
    private float RangeLineStandardHeight = 250f;

    public void Show(int min, int max)
    {
        gameObject.SetActive(true);
        
        newMin = min;
        newMax = max;
        
        oldMin = (int)PrivarenSettings.VoiceLowestMidiValue;
        oldMax = (int)PrivarenSettings.VoiceHighestMidiValue;
        
        UpdateNoteRanges();
        UpdateTopLabel();
    }

    private void UpdateTopLabel()
    {
        var octave = MidiUtilities.GetMidiNoteOctave(newMax);
        var noteHigh = NoteNames.MidiNoteToCommonNoteName(newMax) + octave;
        
        octave = MidiUtilities.GetMidiNoteOctave(newMin);
        var noteLow = NoteNames.MidiNoteToCommonNoteName(newMin) + octave;

        topLabel.text = string.Format(topLabelText, noteLow, noteHigh);
    }

    private void UpdateNoteRanges(bool animate = true)
    {
        var scalingFactor = CalculateLineScalingFactor();
        // Half the combined span in semitones, the midpoint that both bars are centred around.
        var currentRange = CalculateWholeRange() / 2;

        var wholeMinNote = Mathf.Min(oldMin, newMin);
        
        var oldHeight = (oldMax - oldMin) * scalingFactor;
        var newHeight = (newMax - newMin) * scalingFactor;
        
        TransformExtentions.SetHeight(oldVocalRangeRect, oldHeight);
        TransformExtentions.SetHeight(newVocalRangeRect, newHeight);

        var oldMinSteps = oldMin - wholeMinNote;
        var newMinSteps = newMin - wholeMinNote;

        var oldNoteDelta = (oldMax - oldMin) / 2f;
        var newNoteDelta = (newMax - newMin) / 2f;

        // Each bar's midpoint in semitones above the combined lowest note, minus the combined
        // midpoint. Example: old 48-60 and new 45-67 give a span of 22 and a midpoint of 11; the
        // new bar gets 11+0-11=0 and the old bar gets 6+3-11=-2, so at 250/22 per semitone the old
        // bar moves about 22.7 units down.
        var distanceNewNote = (newNoteDelta + newMinSteps) - currentRange;
        var distanceOldNote = (oldNoteDelta + oldMinSteps) - currentRange;

        var distanceToMoveNew = distanceNewNote * scalingFactor;
        var distanceToMoveOld = distanceOldNote * scalingFactor;

        newVocalRangeRect.DOLocalMoveY(distanceToMoveNew, 0.3f).SetEase(Ease.OutQuad);
        oldVocalRangeRect.DOLocalMoveY(distanceToMoveOld, 0.3f).SetEase(Ease.OutQuad);

        // Each label joins the note name with its octave number.
        oldNoteLow.text = (NoteNames.MidiNoteToCommonNoteName(oldMin) + MidiUtilities.GetMidiNoteOctave(oldMin)).ToString();
        oldNoteHigh.text = (NoteNames.MidiNoteToCommonNoteName(oldMax) + MidiUtilities.GetMidiNoteOctave(oldMax)).ToString();

        newNoteLow.text = (NoteNames.MidiNoteToCommonNoteName(newMin) + MidiUtilities.GetMidiNoteOctave(newMin)).ToString();
        newNoteHigh.text = (NoteNames.MidiNoteToCommonNoteName(newMax) + MidiUtilities.GetMidiNoteOctave(newMax)).ToString();
    }

    private float CalculateWholeRange()
    {
        var wholeMax = Mathf.Max(oldMax, newMax);
        var wholeMin = Mathf.Min(oldMin, newMin);
        
        var wholeRange = wholeMax - wholeMin;

        return wholeRange;
    }

    private float CalculateLineScalingFactor()
    {
        return RangeLineStandardHeight / CalculateWholeRange(); 
    }
}
