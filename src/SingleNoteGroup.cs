using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The notes of one tab event that are not shown as a chord: one SingleNote3DBlock a fretted
/// string, cloned from NotePrototype under this group and kept for reuse when fewer are needed.
/// The group moves and bounces as one; each note sits at its string's depth (z).
/// </summary>
public class SingleNoteGroup : MonoBehaviour
{
    public SingleNote3DBlock NotePrototype;

    /// <summary>The notes reserved for the event shown now, in string order.</summary>
    public readonly List<SingleNote3DBlock> SingleNote3DBlocks = new List<SingleNote3DBlock>();

    public bool NoteFillingEnabled { get; set; }

    private readonly List<SingleNote3DBlock> spareBlocks = new List<SingleNote3DBlock>();
    private TabBlockBouncer bouncer;

    private void Awake()
    {
        bouncer = GetComponent<TabBlockBouncer>();
        if (bouncer == null)
        {
            bouncer = gameObject.AddComponent<TabBlockBouncer>();
        }
        if (NotePrototype != null)
        {
            NotePrototype.gameObject.SetActive(false);
        }
    }

    /// <summary>Makes exactly this many notes visible; notes no longer needed are kept aside.</summary>
    public void ReserveNotes(int count)
    {
        while (SingleNote3DBlocks.Count > count)
        {
            var block = SingleNote3DBlocks[SingleNote3DBlocks.Count - 1];
            SingleNote3DBlocks.RemoveAt(SingleNote3DBlocks.Count - 1);
            block.gameObject.SetActive(false);
            spareBlocks.Add(block);
        }
        while (SingleNote3DBlocks.Count < count)
        {
            SingleNote3DBlock block;
            if (spareBlocks.Count > 0)
            {
                block = spareBlocks[spareBlocks.Count - 1];
                spareBlocks.RemoveAt(spareBlocks.Count - 1);
            }
            else
            {
                block = transform.InstantiateAndPrepare(NotePrototype);
            }
            block.gameObject.SetActive(true);
            SingleNote3DBlocks.Add(block);
        }
        foreach (var block in SingleNote3DBlocks)
        {
            block.NoteFillingEnabled = NoteFillingEnabled;
        }
    }

    /// <summary>Puts note i at depth zPositions[i] (its string's z).</summary>
    public void SetNoteZPositions(float[] zPositions)
    {
        for (int i = 0; i < SingleNote3DBlocks.Count && i < zPositions.Length; i++)
        {
            SingleNote3DBlocks[i].transform.SetLocalPositionZ(zPositions[i]);
        }
    }

    /// <summary>Tilts every note by the camera's tilt, so the notes face the camera.</summary>
    public void SetNotesTiltAngle(float tiltAngleDegrees)
    {
        foreach (var block in SingleNote3DBlocks)
        {
            block.transform.SetLocalEulerAnglesX(tiltAngleDegrees);
        }
    }

    public void SetOneColorForAllNotes(Color32 color)
    {
        foreach (var block in SingleNote3DBlocks)
        {
            block.SetNoteColor(color, true, false);
        }
    }

    /// <summary>Note i takes colors[i]; the colours are given in the notes' order.</summary>
    public void SetNoteColors(Color32[] colors)
    {
        for (int i = 0; i < SingleNote3DBlocks.Count && i < colors.Length; i++)
        {
            SingleNote3DBlocks[i].SetNoteColor(colors[i], true, false);
        }
    }

    public void SetGradualFillerParameters(PlaybackTimeTo3DPositionMapper timeToPositionMapper, float fillerStartWidth, float timeToEventEnd)
    {
        foreach (var block in SingleNote3DBlocks)
        {
            block.SetGradualFillerParameters(timeToPositionMapper, fillerStartWidth, timeToEventEnd);
        }
    }

    public void DoVerticalBounce(float factor)
    {
        bouncer.DoVerticalBounce(factor);
    }
}
