/*
 * Lets the user toggle reminder days: each button flips its index in activeDays and recolours its
 * image. The day set is loaded from the current profile on Start and on every profile update, and
 * is written back to the profile when the component is disabled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ReminderUI : MonoBehaviour
{
	public Color activeColor;
	public Color inactiveColor;
	public Button[] days;

	private List<int> activeDays;
	private Image[] dayImages;

	private void Start()
	{
		dayImages = new Image[days.Length];
		for (int i = 0; i < days.Length; i++)
		{
			// A copy made for each pass, because the for variable itself is shared, so listeners
			// capturing it would all see days.Length.
			int index = i;
			dayImages[index] = days[index].GetComponentInChildren<Image>();
			days[index].onClick.AddListener(() =>
			{
				ToggleReminder(days[index]);
			});
		}
		InitializeReminder(SingletonBehaviour<ProfileManager>.Instance.Current);

		ProfileManager.OnProfileUpdated += InitializeReminder;
	}

	private void OnDisable()
	{
		SetReminder();
	}

	private void OnDestroy()
	{
		ProfileManager.OnProfileUpdated -= InitializeReminder;
	}

	private void InitializeReminder(Profile profile)
	{
		// A copy, so toggles change the profile only when SetReminder runs; a profile update
		// before then discards them.
		activeDays = new List<int>(profile.Settings.dailyReminderDays);
		for (int index = 0; index < dayImages.Length; ++index)
		{
			dayImages[index].color = activeDays.Contains(index) ? activeColor : inactiveColor;
		}
	}

	void ToggleReminder(Button dayButton)
	{
		int index = System.Array.IndexOf(days, dayButton);

		if (activeDays.Contains(index))
		{
			activeDays.Remove(index);
			dayImages[index].color = inactiveColor;
		}
		else
		{
			activeDays.Add(index);
			dayImages[index].color = activeColor;
		}
	}

	public void SetReminder()
	{
		SingletonBehaviour<ProfileManager>.Instance.Current.SetDailyReminderDays(activeDays.ToArray());
	}
}
