/*
 * Renders one mission node of a student's syllabus in one of three layouts: a skill-test badge, a
 * locked title, or an unlocked card. The unlocked card shows either a progress slider or a
 * completed medal view. Initialize picks the layout, checking the title against the skill-test
 * patterns first. OnClick opens the mission popup for the stored mission.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class StudentMissionView : MonoBehaviour {

    // Top-level groups.
    public GameObject LockedGameObject;
    public Text LockedTitle;
    public GameObject UnlockedGameObject;
    public Text UnlockedTitle;

    // Groups based on if complete.
    public GameObject IncompleteGameObject;
    public Slider ProgressSlider;
    public GameObject CompleteGameObject;

    // Groups based on if incomplete or silver/gold.
    public GameObject MedalSilver;
    public GameObject MedalGold;
    public Image CheckmarkBadge;
    public Image CheckmarkIcon;
    public Text StarText;
    public Image StarIcon;
    public Image Band;

    // Skill Test handling.
    public GameObject SkillTest;
    public GameObject IncompleteSkillTest;
    public GameObject CompleteSkillTest;
    public Text IncompleteSkillTestLabel;
    public Text CompleteSkillTestLabel;

    /// <summary>
    /// Kept so that OnClick can open the detail popup for the same mission that was rendered.
    /// </summary>
    private MissionResult mission;

    /// <summary>
    /// The regexes used to try to determine if a mission is a skill test or not.
    /// </summary>
    private static readonly Regex[] regexes = new[]
    {
        new Regex(@"Unlock Level (\d+)"),
        new Regex(@"Skill Test Level (\d+)"),
        new Regex(@"Level (\d+) Skill Test")
    };
    
    public void Initialize(MissionResult mission)
    {
        this.mission = mission;

        // check whether the mission is a skill test
        int? level = FindSkillTestLevel(mission.Title);

        // A mission counts as done once Completion reaches 1. This flag picks the complete or
        // incomplete variants of both the skill-test and the unlocked layouts.
        bool done = mission.Completion >= 1;

        SkillTest.SetActive(level != null);
        // Skill tests hide both the locked and unlocked groups and return early, so lock state,
        // progress and medals are never applied to them. Both labels read, for example, "Level 3".
        if (level != null)
        {
            LockedGameObject.SetActive(false);
            UnlockedGameObject.SetActive(false);

            SkillTest.SetActive(true);
            CompleteSkillTest.SetActive(done);
            IncompleteSkillTest.SetActive(!done);

            string label = "Level " + level.Value;
            IncompleteSkillTestLabel.text = label;
            CompleteSkillTestLabel.text = label;

            return;
        }
        
        // A locked mission shows only its title; progress and medal fields are left as they were.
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
            IncompleteGameObject.SetActive(!done);
            CompleteGameObject.SetActive(done);

            if (!done) 
            {
                ProgressSlider.value = mission.Completion;
            }
            else 
            {
                // Gold tints everything gold. Silver keeps the stars gold but makes the band and
                // checkmark silver. Any other badge value gives silver stars, a green band and
                // checkmark icon, and a grey badge.
                Color starTextColor, starIconColor, bandColor, checkmarkBadgeColor, checkmarkIconColor;
                
                if (mission.Badge == "gold") 
                {
                    MedalGold.SetActive(true);
                    MedalSilver.SetActive(false);

                    starTextColor = Colors.Badges.Gold;
                    starIconColor = Colors.Badges.Gold;
                    bandColor = Colors.Badges.Gold;
                    checkmarkBadgeColor = Colors.Badges.Gold;                                                        
                    checkmarkIconColor = Colors.Badges.Gold;
                }
                else if (mission.Badge == "silver") 
                {
                    MedalGold.SetActive(false);
                    MedalSilver.SetActive(true);

                    starTextColor = Colors.Badges.Gold;
                    starIconColor = Colors.Badges.Gold;
                    bandColor = Colors.Badges.Silver;
                    checkmarkBadgeColor = Colors.Badges.Silver;                                                        
                    checkmarkIconColor = Colors.Badges.Silver;
                }
                else 
                {
                    starTextColor = Colors.Badges.Silver;
                    starIconColor = Colors.Badges.Silver;
                    bandColor = Colors.Green;
                    checkmarkBadgeColor = Colors.Grey7;
                    checkmarkIconColor = Colors.Green;
                }

                this.StarText.color = starTextColor;
                this.StarIcon.color = starIconColor;
                this.Band.color = bandColor;
                this.CheckmarkBadge.color = checkmarkBadgeColor;
                this.CheckmarkIcon.color = checkmarkIconColor;

                // The star count and icon are hidden when the mission has no stars to earn.
                bool starsActive = mission.MaxStars > 0;
                StarText.gameObject.SetActive(starsActive);
                StarIcon.gameObject.SetActive(starsActive);

                if (starsActive)
                {
                    // Gold and silver missions show their Gold count against MaxStars, while
                    // others show Stars against MaxStars, giving for example "4/6".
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

    /// <summary>
    /// Callback when the mission is clicked.
    /// </summary>
    public void OnClick()
    {
        StudentMissionMenuPage.Show(this.mission);
    }

    /// <summary>
    /// Tries the patterns in order and returns the number captured by the first one that matches
    /// anywhere in the title. For example, "Level 2 Skill Test" fails the first two patterns and
    /// yields 2 from the third. Null means no pattern matched, and the mission is treated as a
    /// regular one.
    /// </summary>
    private static int? FindSkillTestLevel(string missionTitle)
    {
        foreach (var regex in regexes)
        {
            var match = regex.Match(missionTitle);
            if (match.Success)
            {
                return int.Parse(match.Groups[1].Captures[0].Value);
            }
        }
        return null;
    }
}
