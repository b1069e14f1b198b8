/*
 * A grid cell for one roster student that shows the name and portrait, and swaps its colors and
 * add/remove buttons with its selection state. Initialize stores the student and fills the cell. A
 * click toggles selection and raises OnSelectionChanged with this item.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class StudentGridItem : MonoBehaviour
{
    public Image Background;
    public Text NameLabel;
    public RawImage PortraitImage;
    public GameObject AddButton;
    public GameObject RemoveButton;

    public event Action<StudentGridItem> OnSelectionChanged;

    public CClassRosterEntry Profile { get; private set; }

    bool selected;
    public bool Selected
    {
        get { return selected; }
        set
        {
            // Visuals refresh on every assignment, even when the value is unchanged.
            selected = value;
            UpdateVisuals();
        }
    }

    public void Initialize(CClassRosterEntry student, bool isSelected)
    {
        Profile = student;
        Selected = isSelected;

        NameLabel.text = student.Name;

        // The portrait arrives later through SetPortrait; a student without an avatar keeps the
        // prefab's image.
        if (!String.IsNullOrEmpty(student.Avatar))
        {
            UserManager.GetCopyOfPicture(student.Avatar, SetPortrait);
        }
    }

    public void OnClicked()
    {
        // Selection flips before listeners are told, so they read the new state.
        Selected = !Selected;

        if (OnSelectionChanged != null)
        {
            OnSelectionChanged(this);
        }
    }

    void UpdateVisuals()
    {
        Background.color = Selected ? Palette.Green : Palette.Grey6;
        NameLabel.color = Selected ? Color.black : Color.white;
        AddButton.SetActive(!Selected);
        RemoveButton.SetActive(Selected);
    }

    void SetPortrait(Texture2D texture)
    {
        // In Unity, this == null is true once the object is destroyed, so a picture arriving after
        // the cell is gone is ignored.
        if (this == null || texture == null)
        {
            return;
        }

        PortraitImage.texture = texture;
    }
}
