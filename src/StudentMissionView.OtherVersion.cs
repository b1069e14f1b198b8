/*
 * Draws one mission node in the syllabus tree in one of three states: locked (title only),
 * unlocked but incomplete (progress slider), or complete. A complete mission is tinted by its
 * Badge string: "gold", "silver", or anything else, which uses green and grey. Clicking opens the
 * detail page for the stored mission.
 */
using UnityEngine;
using UnityEngine.UI;
using SpiceTools.SheetMusicDisplay.Alignment;
using SpiceTools;

public class StudentMissionView : MonoBehaviour
{
	public GameObject LockedGameObject;
	public Text LockedTitle;
	
	public GameObject UnlockedGameObject;
	public Text UnlockedTitle;
	
	public GameObject IncompleteGameObject;
	public Slider ProgressSlider;
	
	public GameObject CompleteGameObject;
	public GameObject MedalSilver;
	public GameObject MedalGold;
	public Image CheckmarkBadge;
	public Image CheckmarkIcon;
	public Text StarText;
	public Image StarIcon;
	public Image Band;
	
	/// <summary>
	/// Kept so OnClick can open the detail page for the mission passed to Initialize.
	/// </summary>
	Mission mission;
	
	public void Initialize(Mission mission)
	{
		this.mission = mission;
		if (mission.Locked)
		{
			LockedGameObject.SetActive(true);
			UnlockedGameObject.SetActive(false);
			LockedTitle.text = mission.Title;
		}
		else
		{
			LockedGameObject.SetActive(false);
			UnlockedGameObject.SetActive(true);
			UnlockedTitle.text = mission.Title;
			// A Completion of 1 or more counts as complete; the incomplete and complete groups are
			// always toggled as opposites.
			var isComplete = mission.Completion >= 1f;
			IncompleteGameObject.SetActive(!isComplete);
			CompleteGameObject.SetActive(isComplete);
			
			if (!isComplete)
				ProgressSlider.value = mission.Completion;
			else
			{
				Color starColor;
				Color bandColor;
				Color checkmarkColor;
				Color checkmarkBadgeColor;
				// Each branch assigns all four colors so they are set before use below; the
				// no-badge branch leaves both medal objects as they were.
				if (mission.Badge == "gold")
				{
					MedalGold.SetActive(true);
					MedalSilver.SetActive(false);
					starColor = checkmarkColor = checkmarkBadgeColor = bandColor = SiteConstants.MedalColors.Gold;
				}
				else if (mission.Badge == "silver")
				{
					MedalGold.SetActive(false);
					MedalSilver.SetActive(true);
 					bandColor = checkmarkBadgeColor = checkmarkColor = SiteConstants.MedalColors.Silver;
					// A silver medal still gets a gold star color.
					starColor = SiteConstants.MedalColors.Gold;
				}
				else
				{
					starColor = SiteConstants.MedalColors.Silver;
					checkmarkColor = SiteConstants.Green;
					checkmarkBadgeColor = SiteConstants.Grey7;
					bandColor = SiteConstants.Green;
				}
					
				StarText.color = starColor;
				StarIcon.color = starColor;
				Band.color = bandColor;
				CheckmarkBadge.color = checkmarkBadgeColor;
				CheckmarkIcon.color = checkmarkColor;
				
				// Missions with a MaxStars of zero hide the star counter and icon entirely.
				var isCollectible = mission.MaxStars > 0;
				StarText.gameObject.SetActive(isCollectible);
				StarIcon.gameObject.SetActive(isCollectible);
				if (isCollectible)
				{
					// With a medal the counter shows gold stars, e.g. Gold 2 and MaxStars 5 give
					// "2/5"; without one it shows Stars.
					if (mission.Badge == "gold" || mission.Badge == "silver")
					{
						StarText.text = mission.Gold + "/" + mission.MaxStars;
					}
					else
					{
						StarText.text = mission.Stars + "/" + mission.MaxStars;
					}
				}
			}
		}
	}
	
	public void OnClick()
	{
		StudentMissionMenuPage.Show(mission);
	}
}
