/*
 * Shows one student in a list: header info, a row of instrument icons and a context menu with
 * homework, rename, remove and add-instrument actions. Init stores the profile, then builds the
 * header and the icons. OnContextButtonClicked builds the menu, and ContextMenuCallback maps the
 * chosen position back to an action. Renaming shows an inline InputField, and OnNameEdited commits
 * its text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StudentListItem : MonoBehaviour {

    public Student Profile { get; private set; }
    public StudentInfoHeader InfoHeader;
    public GameObject InstrumentsGroup;
    public Image InstrumentIconPrefab;

    public Sprite[] ContextMenuIcons;
    public InputField NameEditor;

    public void Init(Student profile) {
        this.Profile = profile;
        this.InfoHeader.Initialize(profile);
        this.InitializeInstruments();
    }
    
    public void OnClicked() {
        StudentSyllabusMenuPage.Show(Profile);
    }

    public void OnContextButtonClicked()
    {
        List<string> items = new List<string> {
            "Assign homework",
            "Edit name",
            "Remove student"
        };
        List<Sprite> icons = new List<Sprite>(this.ContextMenuIcons);
        // "Add instrument" is offered only while the student has fewer instruments than
        // StudentManager offers. For example, 2 of 3 gives four menu items and 3 of 3 gives three.
        bool hasInstrumentsLeft = this.Profile.Instruments.Count < StudentManager.AvailableInstruments.Length;
        if (hasInstrumentsLeft)
        {
            items.Add("Add instrument");
        }
        else
        {
            // When there is no fourth item, the last icon is dropped, so the icon list shrinks
            // along with the item list.
            icons.RemoveAt(icons.Count - 1);
        }

        GenericContextPopup.Show(
            this.Profile.Name + "'s details",
            items.ToArray(),
            icons.ToArray(),
            this.ContextMenuCallback
        );
    }

    private void InitializeInstruments() {
        // Old icons are destroyed first, so calling Init again does not pile up duplicates.
        foreach (Transform child in this.InstrumentsGroup.transform) {
            Destroy(child.gameObject);
        }

        foreach (Instrument instrument in this.Profile.Instruments)
        {
            Image icon = InstantiateExtensions.InstantiateAndPrepare<Image>(this.InstrumentsGroup, this.InstrumentIconPrefab, false, null);
            icon.sprite = SingletonBehaviour<InstrumentIconMap>.Instance.GetIcon(instrument);
        }
    }

    /// <summary>
    /// A null index is ignored. Values 0 to 3 follow the order of the items list built in
    /// OnContextButtonClicked, and 3 can only arrive when "Add instrument" was added.
    /// </summary>
    private void ContextMenuCallback(int? index)
    {
        if (index.HasValue)
        {
            switch (index.Value)
            {
                case 0:
                    AddAssignmentForm.Show(this.Profile);
                    break;
                case 1:
                    this.NameEditor.gameObject.SetActive(true);
                    this.NameEditor.text = this.Profile.Name;
                    break;
                case 2:
                    this.RemoveStudent();
                    break;
                case 3:
                    StudentInviteForm.Show(this.Profile);
                    break;
            }
        }
    }

    private void RemoveStudent()
    {
        string[] options = { "Cancel", "Yes" };
        GenericChoicePopup.Show(
            "Remove student", "Are you sure you want to remove this student?", options, choice =>
            {
                // Only the second option, "Yes", removes the student; "Cancel" or no choice leaves
                // the student in place.
                if (choice == 1 && choice.HasValue)
                {
                    StudentManager.RemoveStudent(this.Profile);
                }
            },
            false
        );
    }

    public void OnNameEdited()
    {
        this.NameEditor.gameObject.SetActive(false);

        // An empty name keeps the old one. Otherwise the rename goes to StudentManager and the
        // header label is updated directly with the new text.
        if (!string.IsNullOrEmpty(this.NameEditor.text))
        {
            StudentManager.RenameStudent(this.Profile, this.NameEditor.text);
            this.InfoHeader.NameLabel.text = this.NameEditor.text;
        }
    }
}
