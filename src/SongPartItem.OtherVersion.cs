/*
 * One row of a song's part list: it shows the part's section name and either its stars or a lock
 * icon, and starts that part's play when clicked. A null star count is what marks the row locked.
 * Clicking a locked row plays the not-available sound and the lock animation instead of playing.
 */
using UnityEngine;
using UnityEngine.UI;

public class SongPartItem : MonoBehaviour
{
	public Text Label;
	public SongStarView StarView;
	public Image LockImage;
	public Image Line;

	public SongRecord SongData { get; private set; }
	public int PartID { get; private set; }

	private bool locked = false;
	private Animation lockAnimation;

	public void Initialize(
		SongRecord data,
		ExerciseData exerciseData,
		int partID,
		int? stars,
		bool animate = false,
		float delay = 0f)
	{
		SongData = data;
		PartID = partID;

		// Without time sections the label keeps its previous text.
		if (exerciseData.TimeSections != null)
		{
			Label.text = exerciseData.TimeSections[PartID].SectionId;
		}

		if (stars != null)
		{
			locked = false;
			StarView.gameObject.SetActive(true);
			LockImage.gameObject.SetActive(false);
			StarView.SetStars((int)stars, animate, delay);
		}
		else
		{
			locked = true;
			StarView.gameObject.SetActive(false);
			LockImage.gameObject.SetActive(true);
		}

		Label.color = locked ? ColorProfile.Grey6 : ColorProfile.White;

		// Looked up once and cached; if the lock image has no Animation, clicks on a locked row do
		// nothing.
		if (lockAnimation == null)
		{
			lockAnimation = LockImage.GetComponent<Animation>();
		}
	}

	public void OnClicked()
	{
		if (!locked)
		{
			SongEndMenuPage.Hide();
			MusicServiceClient.SongPlayStarted(SongData, PartID, false, false, false);

			if (SongLessonController.IsStageRunning || SongData.IsFromSyllabus)
			{
				TaskUI.OnTaskPlayStarted(SongData.SongId);
			}
		}
		else if (lockAnimation != null)
		{
			AudioManager.PlayClip(AudioManager.SoundID.BUTTON_CLICK_NOT_AVAILABLE, 1f, false);
			lockAnimation.Play();
		}
	}
}
