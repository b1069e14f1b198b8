/*
 * A selectable student tile. Initialize fills in the name and the selection, and a click toggles
 * the selection and notifies listeners. Each selection change recolours the tile and swaps the add
 * and remove buttons.
 */
using UnityEngine.UI;
using UnityEngine;

public class StudentGridItem : MonoBehaviour
{
    public Image     Background;
    public Text      NameLabel;
    public RawImage  PortraitImage;
    public GameObject AddButton;
    public GameObject RemoveButton;

    public Student Profile { get; private set; }

    public event System.Action<StudentGridItem> OnSelectionChanged;

    private bool selected = false;
    public bool Selected
    {
        get
        {
            return selected;
        }
        set
        {
            // Every assignment refreshes the visuals, even one with an unchanged value.
            selected = value;
            UpdateVisuals();
        }
    }

    public void Initialize(Student profile, bool selected)
    {
        Profile = profile;
        Selected = selected;

        NameLabel.text = profile.Name;
        if (!string.IsNullOrEmpty(profile.Avatar))
        {
            AvatarLoadHelper.LoadTexture(profile.Avatar, SetPortrait);
        }
    }

    public void OnClicked()
    {
        // The state changes before listeners are told, so they read the new Selected value.
        Selected = !Selected;

        if (OnSelectionChanged != null)
            OnSelectionChanged(this);
    }

    private void UpdateVisuals()
    {
        Background.color = Selected ? Colors.Green : Colors.Grey6;
        NameLabel.color = Selected ? Color.black : Color.white;
        //change buttons
        AddButton.SetActive(!Selected);
        RemoveButton.SetActive(Selected);
    }

    private void SetPortrait(Texture2D Texture)
    {
        // Unity reports a destroyed component as null, so a portrait arriving after the tile is
        // gone is dropped.
        if (this == null || Texture == null)
            return;

        PortraitImage.texture = Texture;
    }
}
