/*
 * Draws one on-screen piano key. It holds the key's rect, MIDI note and note-naming mode, writes
 * the note label from the pitch class, and switches between the up and down graphics, the
 * highlight overlay and the color gradients. The right and wrong calibration marks appear only
 * while PianoFingerSetupCalibration.InPianoFingerCalibration is true. Layout calls depend on
 * KeyRect, which Awake fills in.
 */
using UnityEngine;
using UnityEngine.UI;

public class PianoKey : MonoBehaviour
{
    public enum NoteNaming
    {
        Sharps,
        Flats,
        SharpsAndFlats
    }


    public Graphic keyUp;
    public Graphic keyUpGradient;

    public Graphic keyDown;
    public Graphic keyDownGradient;

    public Text noteNameLabel;
    public GameObject middleLabel;
    public Image highlightImage;
    public Image calibrateRightImage;
    public Image calibrateWrongImage;
    public Color highlightIncorrectColor;

    NoteNaming noteNaming = NoteNaming.SharpsAndFlats;

    /// <summary>
    /// Indexed by pitch class 0 to 11, starting at C. This is the default table, showing both
    /// spellings on two lines for black keys.
    /// </summary>
    static readonly string[] pcKeyNames = new string[]
    {
        "C", "C#\nDb", "D","D#\nEb","E","F","F#\nGb","G", "G#\nAb", "A","A#\nBb", "B"
    };
    static readonly string[] pcKeyNamesSharps = new string[]
    {
        "C", "C#", "D","D#","E","F","F#","G", "G#", "A","A#", "B"
    };
    static readonly string[] pcKeyNamesFlats = new string[]
    {
        "C", "Db", "D","Eb","E","F","Gb","G", "Ab", "A","Bb", "B"
    };

    public RectTransform KeyRect { get; private set; }

    public int MidiNote { get; private set; }

    void Awake()
    {
        KeyRect = gameObject.GetComponent<RectTransform>();
    }

    public float GetKeyPixelWidth()
    {
        return KeyRect.sizeDelta.x;
    }

    public void SetKeyPixelWidth(float valuePixels)
    {
        Vector2 newSize = KeyRect.sizeDelta;
        newSize.x = valuePixels;
        KeyRect.sizeDelta = newSize;
    }

    public void SetHorizontalPositionInPixels(float valuePixels)
    {
        Vector3 newPos = KeyRect.localPosition;
        newPos.x = valuePixels;
        KeyRect.localPosition = newPos;
    }

    /// <summary>
    /// Zeroing the vertical offsets puts the key's top and bottom edges exactly on its anchors,
    /// undoing any vertical stretch or shift.
    /// </summary>
    public void ResetScale()
    {
        KeyRect.localScale = Vector3.one;

        Vector2 newOffsetMax = KeyRect.offsetMax;
        newOffsetMax.y = 0;
        KeyRect.offsetMax = newOffsetMax;

        Vector2 newOffsetMin = KeyRect.offsetMin;
        newOffsetMin.y = 0;
        KeyRect.offsetMin = newOffsetMin;
    }

    public void SetMidiNote(int midiNote)
    {
        MidiNote = midiNote;
        RefreshLabel();
    }

    public void SetNoteNaming(NoteNaming naming)
    {
        noteNaming = naming;
        RefreshLabel();
    }

    public void RefreshLabel()
    {
        var names = pcKeyNames;
        if(noteNaming == NoteNaming.Flats)
        {
            names = pcKeyNamesFlats;
        }
        else if(noteNaming == NoteNaming.Sharps)
        {
            names = pcKeyNamesSharps;
        }
        // For example, MIDI 61 gives 61 % 12 = 1, which labels the key "Db" in Flats mode, "C#" in
        // Sharps mode and "C#\nDb" by default.
        var mnPC = MidiNote % 12;
        noteNameLabel.text = names[mnPC];

        // Note 60 is middle C, and only it activates the middle label here.
        if(MidiNote == 60)
        {
            middleLabel.SetActive(true);
        }
    }

    public void ShowKeyPress(bool isPressed)
    {
        keyUp.gameObject.SetActive(!isPressed);
        keyDown.gameObject.SetActive(isPressed);
    }

    /// <summary>
    /// A correct highlight takes the key's current gradient color, which ShowColor sets, and a
    /// wrong one uses highlightIncorrectColor. The check and cross images are enabled only during
    /// finger calibration.
    /// </summary>
    public void ShowKeyHighlight(bool highlight, bool correct)
    {
        if(highlight)
        {
            highlightImage.gameObject.SetActive(true);
            calibrateRightImage.enabled = PianoFingerSetupCalibration.InPianoFingerCalibration && correct;
            calibrateWrongImage.enabled = PianoFingerSetupCalibration.InPianoFingerCalibration && !correct;
            highlightImage.color = correct ? keyUpGradient.color : highlightIncorrectColor;
        }
        else
        {
            highlightImage.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Both gradients get the color, so it stays visible whether the key is drawn up or down.
    /// </summary>
    public void ShowColor(Color color)
    {
        keyUpGradient.color = color;
        keyUpGradient.gameObject.SetActive(true);
        keyDownGradient.color = color;
        keyDownGradient.gameObject.SetActive(true);
    }

    public void HideColor()
    {
        keyUpGradient.gameObject.SetActive(false);
        keyDownGradient.gameObject.SetActive(false);
    }
}
