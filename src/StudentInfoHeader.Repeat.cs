/*
 * Fills a header for one roster student: the name, a portrait loaded by callback, a homework
 * status line, and an optional week diagram and level display.
 */
using System;
using System.Linq;
using DSP;
using UnityEngine;
using UnityEngine.UI;

public class StudentInfoHeader : MonoBehaviour
{
    public Text NameLabel;
    public RawImage PortraitImage;
    public Text AssignmentStatusText;
    public StudentWeekDiagram Diagram;
    public AccumulatingLevelDisplayController LevelDisplay;
    public bool BlackStatusText;

    public void Initialize(CClassRosterEntry profile)
    {
        NameLabel.text = profile.Name;

        if (!String.IsNullOrEmpty(profile.Avatar))
        {
            UserManager.GetCopyOfPicture(profile.Avatar, SetPortrait);
        }

        if (profile.Assignments.Count > 0)
        {
            // Green only when every assignment has a completion of 1 or more. A student with no
            // assignments gets the white "No homework" line instead.
            var bAllComplete = profile.Assignments.All(x => x.Completion >= 1);

            AssignmentStatusText.text = bAllComplete ? "All homework done" : "Unfinished homework";
            AssignmentStatusText.color = bAllComplete ? Palette.Green : Palette.Orange;
        }
        else
        {
            AssignmentStatusText.text = "No homework";
            AssignmentStatusText.color = Color.white;
        }

        // Diagram and LevelDisplay are optional and are skipped when unassigned.
        if (Diagram != null)
        {
            Diagram.Init(profile);
        }

        if (LevelDisplay != null)
        {
            LevelDisplay.Reset(profile.Level);
        }

        // Applied last, so it overrides the green, orange or white color chosen above.
        if (BlackStatusText)
        {
            AssignmentStatusText.color = Color.black;
        }
    }

    void SetPortrait(Texture2D texture)
    {
        // Skips pictures that arrive after this header is destroyed or that failed to load.
        if (this == null || texture == null)
        {
            return;
        }

        PortraitImage.texture = texture;
    }
}
