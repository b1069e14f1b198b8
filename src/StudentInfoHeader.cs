/*
 * Fills a student header with the name, the avatar and a homework status line, and, when assigned,
 * a week diagram and a level display.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Linq;

public class StudentInfoHeader : MonoBehaviour
{
    public Text          NameLabel;
    public RawImage      PortraitImage;
    public Text          AssignmentStatusText;
    public StudentWeekDiagram Diagram;
    public AccumulatingLevelDisplayController LevelDisplay;
    public bool BlackStatusText;

    public void Initialize(Student profile)
    {
        NameLabel.text = profile.Name;
        if (!string.IsNullOrEmpty(profile.Avatar))
        {
            AvatarLoadHelper.LoadTexture(profile.Avatar, SetPortrait);
        }

        if (profile.Assignments.Count > 0)
        {
            // With assignments, the status is green only if every completion is at least 1; a
            // single assignment at 0.5 makes it orange.
            bool allDone = profile.Assignments.All(assignment => assignment.Completion >= 1f);
            AssignmentStatusText.text = allDone ? "All homework done" : "Unfinished homework";
            AssignmentStatusText.color = allDone ? Colors.Green : Colors.Orange;
        }
        else
        {
            AssignmentStatusText.text = "No homework";
            AssignmentStatusText.color = Color.white;
        }

        if(Diagram)
        {
            Diagram.Init(profile);
        }

        if (LevelDisplay)
        {
            LevelDisplay.Reset(profile.Level, true);
        }

        // Runs last, so black overrides any colour chosen above.
        if (BlackStatusText)
        {
            AssignmentStatusText.color = Color.black;
        }
    }

    private void SetPortrait(Texture2D texture)
    {
        // A destroyed header compares equal to null in Unity, so a late portrait is ignored.
        if (this == null || texture == null)
            return;

        PortraitImage.texture = texture;
    }
}
