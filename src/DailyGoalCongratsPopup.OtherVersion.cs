/*
 * Popup congratulating the player on reaching the daily star goal. Show creates the single
 * instance and opens it unless it is already visible. Opening starts a looping success sound and
 * loads the daily goal log asynchronously; the load callback picks a heading by times reached,
 * fills the dial and logs analytics. Closing runs the stored callback, and disabling reports the
 * chosen variant and disposes the sound.
 */
using Robin.Logging;



using UnityEngine;

using UnityEngine.SocialPlatforms;

using UnityEngine.UI;



using System;

using System.Collections.Generic;



public class DailyGoalCongratsPopup : AnimatedMenuPage <DailyGoalCongratsPopup>

{

	#region Constants

	public const int TimesGoalReachedForBonus = 6;

	#endregion Constants



	#region References

	public DailyGoalDial DailyGoalDial;

	public Text Heading;

	#endregion References

	

	/// <summary>
	/// Null until a log has loaded; then times reached clamped to 1..TimesGoalReachedForBonus.
	/// </summary>
	private int? contentVariant;

	private SongCollectionType.Value songType;

	private Action callback;

	private NativeAudioClip loop;



	/// <summary>
	/// Four base headings; Awake pads this to TimesGoalReachedForBonus entries.
	/// </summary>
	private List<string> headingTexts = new List<string> { "Congratulations! You’ve reached your daily goal", "Excellent, you’ve doubled your daily goal – keep it up!", "Wow, you’ve just tripled your daily goal – great job!", "Wow, that’s a lot of stars – awesome playing!" };



	protected override void Awake()

	{

		base.Awake();

		const int index = 3; // (count of first default heading elements) - 1

		// With index 3 and a bonus count of 6, i runs 3 and 4, appending the fourth heading twice
		// for six entries; the last is then replaced.
		for(int i = index; i < TimesGoalReachedForBonus - 1; ++i)

		{

			headingTexts.Add(headingTexts[index]);

		}



		headingTexts[TimesGoalReachedForBonus - 1] = string.Format("Better slow down there {0}, we’re running out of stars!", (ProfileManager.CurrentInstrument == Instrument.Piano ? "Mozart" : "Hendrix"));
    }



	private void OnDisable()

	{

		if (contentVariant.HasValue)

		{

			LocalyticsUnity.TagEvent(LogEvent.DailyGoalReached, contentVariant.Value);

		}



		NativeHelpers.SafeDispose(ref loop);

	}



	public static void Show(SongCollectionType.Value songCollectionType, Action onClosedCallback = null)

	{

		DailyGoalCongratsPopup.CreateInstance();

		DailyGoalCongratsPopup.Instance.ShowInstance(songCollectionType, onClosedCallback);

	}



	private void ShowInstance(SongCollectionType.Value songCollectionType, Action onClosedCallback)

	{

		if (Visible)

		{

			// Already showing: the new caller is not queued, and its callback runs at once.
			if (onClosedCallback != null)

			{

				onClosedCallback();

			}

			

			return;

		}



		songType = songCollectionType;

		callback = onClosedCallback;

		Open();

	}



	protected override void Open()

	{

		base.Open();

		loop = AudioEngine.Instance.LoadNativeAudioClip(ClipCollectionManager.ClipCollectionType.SES_SuccessLoop);

		loop.Play(1.0f, true, true);



		LocalStorageBuf.Get <DailyGoalLog>(LocalStorageRoot.Stars, OnDailyGoalLogLoaded);

	}



	protected override void Close()

	{

		base.Close();



		if (callback != null)

		{

			callback();

		}

	}



	private void OnDailyGoalLogLoaded(DailyGoalLog log)

	{

		// The load completes later, so the popup may have been destroyed or hidden meanwhile.
		if (this == null || !gameObject.activeInHierarchy)



		{

			return;

		}



		if (log.Current.TimesReached == 0)

		{

			Debug.LogError("[DailyGoalCongratsPopup] Attempting to congratulate for a goal that has not been reached!");



			return;

		}



		// Reaching the goal 9 times clamps to 6 and shows the last heading; once shows the first.
		contentVariant = Mathf.Clamp(log.Current.TimesReached, 1, TimesGoalReachedForBonus);

		Heading.text = headingTexts[contentVariant.Value-1];

		LocalyticsUnity.TagEvent(LogEvent.DailyGoalReached, contentVariant.Value, null);



		DailyGoalDial.Initialize(log.Current.Count, log.Current.Goal);



		EventLogHelper.LogEvent("Daily Goal Completed", "Game", string.Empty, new Dictionary<string, string> { { "Daily Goal Completed Type", ((int)songType).ToString() }, { "Daily Goal Completed Times", log.Current.TimesReached.ToString() } }, true, true);  

	}

}
