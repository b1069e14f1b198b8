/*
 * Form page that creates a collection or edits an existing one, and can add a song to a newly
 * created collection. Show makes the page instance and opens it; Populate fills the heading and
 * fields, and a collection with a non-empty Id counts as an update. Saving validates both fields,
 * copies them into the collection, and sends an edit or add request while a waiting screen is
 * shown. On success the callbacks hide the collection menu, reload the song pages and close this
 * page once the user confirms a popup. The public switch always holds the opposite of
 * Collection.Public.
 */
using System;
using Messages;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;

public class EditCollectionPage : SimpleMenuPage<EditCollectionPage>
{
	/// <summary>
	/// A word matches anywhere in the text, case-insensitively, because the input is lowercased
	/// before the check.
	/// </summary>
	static readonly string[] ReservedWords = new string[]{"privaren"};

	[SerializeField]
	private Text heading;
	[SerializeField]
	public InputField nameInput;
	[SerializeField]
	public InputField descriptionInput;
	[SerializeField]
	private Switch publicSwitch;

	private Collection collection;
	private SongData songData;

	#region Public

	public static void Show(Collection col, SongData song = null)
	{
		MenuPage<EditCollectionPage>.CreateInstance();
		MenuPage<EditCollectionPage>.Instance.ShowInstance(col, song);
	}

    public override void OnBackPressed()
    {
        Close();
    }

	public void OnSaveButtonClicked()
	{
		if (!ValidateInput())
			return;

		SaveCollection();
	}

    #endregion

    #region Private

    private void ShowInstance(Collection col, SongData song)
	{
		Open();
		this.collection = col;
		this.songData = song;
		Populate();
	}

	/// <summary>
	/// Checks run in order: empty or only whitespace, then longer than max, then reserved words.
	/// The first failure shows one error at the field and returns false; for example, a
	/// 41-character name gives "Name cannot be longer than 40 characters".
	/// </summary>
	private bool ValidateInput(InputField input, string fieldName, Vector2 offset, int max)
	{
		if (string.IsNullOrEmpty(input.text) || input.text.Trim().Length == 0)
		{
			FormValidation.ShowError(input, offset, fieldName + " missing");

			return false;
		}
		else if (input.text.Length > max)
		{
			FormValidation.ShowError(input, offset,
						fieldName + " cannot be longer than " + max + " characters");

			return false;
		}
		else
		{
			var word = ValidateReservedWords(input.text);
			if (word != null)
			{
				FormValidation.ShowError(input, offset, "The word '" + word + "' is not allowed");
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Returns the first reserved word the value contains, or null when there is none.
	/// </summary>
	string ValidateReservedWords(string value)
	{
		for (int i = 0; i < ReservedWords.Length; i++)
		{
			string word = ReservedWords[i];
			if (value.ToLower().Contains(word))
			{
				return word;
			}
		}
		return null;
	}

	bool IsInUpdateMode()
	{
		return collection != null && !string.IsNullOrEmpty(collection.Id);
	}

	void Populate()
	{
		if (IsInUpdateMode())
			heading.text = "EDIT COLLECTION";
		else
			heading.text = "CREATE A COLLECTION";

		// A blank form for a new collection; a switch set to false makes SaveCollection set Public
		// to true.
		if (collection == null)
		{
			nameInput.text = string.Empty;
			descriptionInput.text = string.Empty;
            publicSwitch.Value = false;
			return;
		}

		// Texts are copied in only when the collection has a title; otherwise the fields stay as
		// they are and only the switch is reset.
		if (!string.IsNullOrEmpty(collection.Title))
		{
			nameInput.text = collection.Title;
			descriptionInput.text = collection.Description;
			publicSwitch.Value = !collection.Public;
		}
		else
            publicSwitch.Value = false;
	}

	/// <summary>
	/// Validates the user input. Shows error for incorrect fields.
	/// </summary>
	/// <returns><c>true</c>, if input was validated, <c>false</c> otherwise.</returns>
	bool ValidateInput()
	{
		// Both fields are checked without short-circuiting, so errors for both show at once.
		bool validName 	   = ValidateInput(nameInput, "Name", Vector2.zero, 40);
		bool validSubtitle = ValidateInput(descriptionInput, "Description", Vector2.zero, 100);

		return validName && validSubtitle;
	}

	/// <summary>
	/// Calls the Social API to save the collection.
	/// </summary>
	void SaveCollection()
	{
		// A new Collection has no Id, so IsInUpdateMode below is false and the add path runs; the
		// object is kept for OnCollectionSaved.
		if(collection == null)
		{
			collection = new Collection();
		}

		collection.Title 		= nameInput.text;
        collection.Description	= descriptionInput.text;
        collection.Public 		= !publicSwitch.Value;

		if (IsInUpdateMode())
		{
			GenericWaitingScreen.StartWaiting(gameObject, "Updating collection...", false, null);
			DiscoverCollectionsMessageHandler.EditCollection(collection, OnCollectionUpdatedDone);
			MusicDataAnalytics.LogCollectionEdited(collection);
		}
		else
		{
			GenericWaitingScreen.StartWaiting(gameObject, "Saving collection...", false, null);
			DiscoverCollectionsMessageHandler.AddCollection(collection, OnCollectionSaved);
			MusicDataAnalytics.LogCollectionCreated(collection);
		}
	}

	/// <summary>
	/// A null id means the add failed. With a song pending, the new id is stored on the collection
	/// before the song is added, and OnSongAddedToNewCollection shows the popup.
	/// </summary>
	void OnCollectionSaved(string id)
	{
        GenericWaitingScreen.StopWaiting(gameObject);
		if (id != null)
		{
			if (songData != null)
			{
				Debug.Log(id);
				collection.Id = id;
				DiscoverCollectionsMessageHandler.SetCollectionByReferenceId(collection, songData, OnSongAddedToNewCollection);
			}
			else
			{
				HideCollectionMenuAndReloadSongPages();

                GenericChoicePopup.Show(string.Empty, "Collection added successfully!", new[] { "OK" }, (result) =>
                                        {
                                            Close();
                                        });
                
			}
		}
		else
		{
            GenericErrorPopup.Show("Could not save the collection. Please try again later.", null);
		}
	}

	/// <summary>
	/// The menu is hidden and pages are reloaded even on failure, because the collection already
	/// exists.
	/// </summary>
	void OnSongAddedToNewCollection(bool success)
	{
		HideCollectionMenuAndReloadSongPages();

		if (!success)
		{
			GenericErrorPopup.Show("The collection was created, but the song could not be added to it. Please try again later.", null);
			return;
		}

        GenericChoicePopup.Show(string.Empty, "Song added to collection successfully!", new[] { "OK" }, (result) =>
                                {
                                    Close();
                                });
	}

	void OnCollectionUpdatedDone(bool success)
	{
        GenericWaitingScreen.StopWaiting(gameObject);
		if (success)
		{
			HideCollectionMenuAndReloadSongPages();

            GenericChoicePopup.Show(string.Empty, "Collection updated successfully!", new[] { "OK" }, (result) =>
                                    {
                                        Close();
                                    });
		}
		else
		{
            GenericErrorPopup.Show("Could not update the collection. Please try again later.", null);
		}
	}
    
    void HideCollectionMenuAndReloadSongPages()
    {
        CollectionMenuPage.Hide();
        // The song pages are reloaded only when a SongMenuPage instance exists.
        if (MenuPage<SongMenuPage>.Instance != null)
        {
            MenuPage<SongMenuPage>.Instance.ReloadSongPages();
        }
    }
    
    #endregion
}
