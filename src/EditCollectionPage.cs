/*
 * A menu page for creating a collection, or for editing one that already has an id, that can also
 * add a song to a newly created collection. Show opens the page and fills the form from the given
 * collection. Saving validates the name and description, writes them and the inverted public
 * switch onto the collection, then calls the create or update API, logs analytics and shows a
 * waiting screen. On success the callbacks close the collection page, reload the song pages and
 * show a popup whose OK closes this page. On failure an error popup is shown instead.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class EditCollectionPage : SimpleMenuPage<EditCollectionPage>
{
    [SerializeField]
    private Text heading;
    [SerializeField]
    private InputField nameInput;
    [SerializeField]
    private InputField descriptionInput;
    [SerializeField]
    private Switch publicSwitch;

    /// <summary>
    /// Entries are matched as substrings of the lowercased input, so each entry must be lowercase
    /// to ever match.
    /// </summary>
    private static readonly string[] ReservedWords = new string[] { "privaren" };

    private CollectionDetails collection;
    private SongData songData;

    /// <summary>
    /// songData is added only after a successful create; the update path never uses it.
    /// </summary>
    public static void Show(CollectionDetails collection, SongData songData = null)
    {
        CreateInstance();
        Instance.ShowInstance(collection, songData);
    }

    public override void OnBackPressed()
    {
        Close();
    }

    public void OnSaveButtonClicked()
    {
        if (!ValidateInput())
        {
            return;
        }
        SaveCollection();
    }

    public void GoToSongsList()
    {
        Close();
    }

    private void ShowInstance(CollectionDetails collection, SongData songData)
    {
        Open();
        this.collection = collection;
        this.songData = songData;
        Populate();
    }

    private bool ValidateInput(InputField input, string warning, Vector2 fieldOffset, int maxLength)
    {
        // Whitespace-only text counts as missing; for example, three spaces trim to length 0.
        if (string.IsNullOrEmpty(input.text) || input.text.Trim().Length == 0)
        {
            FormValidation.ShowError(input, fieldOffset, warning + " missing", true);
            return false;
        }
        // Length is checked on the untrimmed text, so surrounding spaces count toward the limit;
        // for example, 41 characters fail a limit of 40.
        if (input.text.Length > maxLength)
        {
            FormValidation.ShowError(input, fieldOffset, warning + " cannot be longer than " + maxLength + " characters", true);
            return false;
        }
        string containedReservedWord = ValidateReservedWords(input.text);
        if (containedReservedWord != null)
        {
            FormValidation.ShowError(input, fieldOffset, "The word '" + containedReservedWord + "' is not allowed", true);
            return false;
        }
        return true;
    }

    private string ValidateReservedWords(string inputString)
    {
        for (int i = 0; i < ReservedWords.Length; i++)
        {
            string reservedWord = ReservedWords[i];
            if (inputString.ToLower().Contains(reservedWord))
            {
                return reservedWord;
            }
        }
        return null;
    }

    private bool IsInUpdateMode()
    {
        // A collection with no id is treated as new, so Save creates it instead of updating it.
        return collection != null && !string.IsNullOrEmpty(collection.Id);
    }

    private void Populate()
    {
        if (IsInUpdateMode())
        {
            heading.text = "EDIT COLLECTION";
        }
        else
        {
            heading.text = "CREATE A COLLECTION";
        }

        // With no collection the form is blanked and the switch turned off, which saves the
        // collection as public.
        if (collection == null)
        {
            nameInput.text = string.Empty;
            descriptionInput.text = string.Empty;
            publicSwitch.Value = false;
            return;
        }

        // A collection without a title keeps whatever the inputs already held and only turns the
        // switch off.
        if (!string.IsNullOrEmpty(collection.Title))
        {
            nameInput.text = collection.Title;
            descriptionInput.text = collection.Description;
            // A public collection shows the switch off, mirroring the inversion in SaveCollection.
            publicSwitch.Value = !collection.Public;
        }
        else
        {
            publicSwitch.Value = false;
        }
    }

    private bool ValidateInput()
    {
        // Both fields are validated before the results are combined, so the description's error
        // still shows when the name fails too.
        bool isNameValid = ValidateInput(nameInput, "Name", new Vector2(0f, 0f), 40);
        bool isDescValid = ValidateInput(descriptionInput, "Description", new Vector2(0f, 0f), 100);
        return isNameValid && isDescValid;
    }

    private void SaveCollection()
    {
        bool updating = false;

        // A passed-in collection is filled in place; this includes one without an id, which is
        // then created.
        if (collection == null)
        {
            collection = new CollectionDetails();
        }

        collection.Title = nameInput.text;
        collection.Description = descriptionInput.text;

        // Collection public switch is inverted (i.e. if it's on it means "private"):
        collection.Public = !publicSwitch.Value;

        if (IsInUpdateMode())
        {
            updating = true;
            CollectionsApi.UpdateCollection(collection, OnCollectionUpdatedDone);
        }
        else
        {
            CollectionsApi.CreateCollection(collection, OnCollectionSaved);
        }

        // Sending to Analytics..
        if (updating)
        {
            SongAnalytics.CollectionUpdated(collection);
        }
        else
        {
            SongAnalytics.CollectionSaved(collection);
        }

        // Show waiting screen:
        GenericWaitingScreen.StartWaiting(gameObject, "Uploading song...", false);
    }

    private void OnCollectionSaved(string resultId)
    {
        GenericWaitingScreen.StopWaiting(gameObject);
        // A null id means the create failed.
        if (resultId != null)
        {
            if (songData != null)
            {
                Debug.Log(resultId);
                // The id is stored first so that the add call receives a collection that has one.
                collection.Id = resultId;
                CollectionsApi.AddSongToCollection(collection, songData, OnSongAddedToNewCollection);
            }
            else
            {
                if (CollectionMenuPage.Instance != null)
                {
                    CollectionMenuPage.Instance.ForceClose();
                }
                if (SongMenuPage.Instance != null)
                {
                    SongMenuPage.Instance.ReloadSongPages();
                }

                // Show success:                
                GenericChoicePopup.Show(string.Empty, "Collection added successfully!", new string[] { "OK" },
                    delegate { GoToSongsList(); });
            }
        }
        else
        {
            // Show heroku error:
            GenericErrorPopup.Show("Could not save the collection. Please try again later.", null);
        }
    }

    private void OnSongAddedToNewCollection(bool success)
    {
        // The collection page is closed and the song pages are reloaded even if adding the song
        // failed, because the collection exists by then.
        if (CollectionMenuPage.Instance != null)
        {
            CollectionMenuPage.Instance.ForceClose();
        }
        if (SongMenuPage.Instance != null)
        {
            SongMenuPage.Instance.ReloadSongPages();
        }

        if (!success)
        {
            GenericErrorPopup.Show("The collection was created, but the song could not be added to it. Please try again later.", null);
            return;
        }

        // Show success:
        GenericChoicePopup.Show(string.Empty, "Collection added successfully!", new string[] { "OK" },
            delegate { GoToSongsList(); });
    }

    private void OnCollectionUpdatedDone(bool success)
    {
        GenericWaitingScreen.StopWaiting(gameObject);
        if (success)
        {
            if (CollectionMenuPage.Instance != null)
            {
                CollectionMenuPage.Instance.ForceClose();
            }
            if (SongMenuPage.Instance != null)
            {
                SongMenuPage.Instance.ReloadSongPages();
            }

            // Show success:
            GenericChoicePopup.Show(string.Empty, "Collection updated successfully!", new string[] { "OK" },
                delegate { GoToSongsList(); });
        }
        else
        {
            // Show heroku error:
            GenericErrorPopup.Show("Could not update the collection. Please try again later.", null);
        }
    }
}
