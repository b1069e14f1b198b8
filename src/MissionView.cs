/*
 * Mission row that shows either a locked or an unlocked layout, with progress, completion
 * checkmark, medal, colored band and star count. Populate sets these from the Mission. When
 * animating, it compares the current active states with the new data to decide which transitions
 * to play. Clicks route to the guided page, to locked feedback with a skill test offer, or to the
 * base mission menu. Update hides both layouts while the row is off screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionView : ClickableMissionViewBase {
    public GameObject LockedRoot;
    public Text LockedTitle;
    public AnimateOnEnable LockedAnimation;

    public GameObject UnlockedRoot;
    public Text UnlockedTitle;
    public Image MedalSilver;
    public Image MedalGold;
    public AnimateOnEnable MedalAnimation;
    public AnimateOnEnable UnlockedAnimation;
    public Slider ProgressSlider;
    public GameObject ContinueGameObjectHighlight;

    // to show a checkmark for a completed mission
    public GameObject CompleteRoot;
    public Image CheckmarkBadge;
    public Image CheckmarkIcon;
    public AnimateOnEnable CheckmarkAnimation;

    // to show the number of stars a user got on this mission
    public Text StarText;
    public Image StarIcon;
    public Image Band;

    /// <summary>
    /// Returns 2 when the licensed song feature is available and the current instrument is Guitar,
    /// otherwise 1; OnClicked sends missions below this level to the guided page.
    /// </summary>
    public static int GetMaximumLevelForGuidedMissions() {
        // to test the licensed-songs-related features in the syllabus, we display only two levels
        return SongDataManager.IsLicensedSongFeatureAvailable() && ProfileManager.CurrentInstrument == Instrument.Guitar
            ? 2
            : 1;
    }

    protected override void Populate(bool animate) {
        base.Populate(animate);

        // True only when the locked layout is still showing but the mission is no longer locked,
        // that is, it was just unlocked.
        bool isUnlocked = LockedRoot.activeSelf && !Mission.IsLocked;
        if (animate && isUnlocked) {
            // In this branch the roots are not toggled here; Update sets them from IsLocked and
            // visibility on each frame.
            UnlockedAnimation.Play();
        } else {
            LockedRoot.SetActive(Mission.IsLocked);
            UnlockedRoot.SetActive(!Mission.IsLocked);
        }
        if (Mission.IsLocked) {
            LockedTitle.text = Mission.Title;
        } else {
            UnlockedTitle.text = Mission.Title;

            bool missionComplete = Mission.CompletionRate >= 1;
            // Read before the slider is hidden below: a slider that is still active means the row
            // last showed this mission as incomplete.
            bool justCompleted = missionComplete && ProgressSlider.gameObject.activeSelf;
            ProgressSlider.gameObject.SetActive(!missionComplete);
            CompleteRoot.SetActive(missionComplete);

            if (!missionComplete) {
                MedalGold.gameObject.SetActive(false);
                MedalSilver.gameObject.SetActive(false);
                ProgressSlider.value = Mission.CompletionRate;
            } else {
                // Mission is 100% complete.

                // animate the medal for a few seconds, if needed. This will slide in the medal and show
                // the checkmark for an instant; because the medal animation is longer, we wait for it to
                // finish before hiding the checkmark.
                bool medalWasntShown = !MedalSilver.gameObject.activeSelf && Mission.Badge == MissionBadge.Silver ||
                                       !MedalGold.gameObject.activeSelf && Mission.Badge == MissionBadge.Gold;
                // medalWasntShown must be computed before the medals are activated below. A newly
                // earned medal plays the full animation; a fresh completion without a new medal
                // plays only the checkmark and band.
                if (animate) {
                    if (medalWasntShown) {
                        Animate(true);
                    } else if (justCompleted) {
                        Animate(false);
                    }
                }

                // Gold makes everything gold. Silver gives a gold star with the rest silver. Any
                // other badge gives a silver star, a green band and icon, and a grey checkmark
                // badge.
                Color starColor, bandColor, checkmarkBadgeColor, checkmarkIconColor;
                // update the medal and check mark colors
                if (Mission.Badge == MissionBadge.Gold) {
                    MedalGold.gameObject.SetActive(true);
                    MedalSilver.gameObject.SetActive(false);
                    starColor = Colors.Badges.Gold;
                    bandColor = Colors.Badges.Gold;
                    checkmarkBadgeColor = Colors.Badges.Gold;
                    checkmarkIconColor = Colors.Badges.Gold;
                } else if (Mission.Badge == MissionBadge.Silver) {
                    MedalGold.gameObject.SetActive(false);
                    MedalSilver.gameObject.SetActive(true);
                    starColor = Colors.Badges.Gold;
                    bandColor = Colors.Badges.Silver;
                    checkmarkBadgeColor = Colors.Badges.Silver;
                    checkmarkIconColor = Colors.Badges.Silver;
                } else {
                    starColor = Colors.Badges.Silver;
                    bandColor = Colors.Green;
                    checkmarkBadgeColor = Colors.Grey7;
                    checkmarkIconColor = Colors.Green;
                }

                StarText.color = starColor;
                StarIcon.color = starColor;
                Band.color = bandColor;
                CheckmarkBadge.color = checkmarkBadgeColor;
                CheckmarkIcon.color = checkmarkIconColor;

                // display the starts for this mission
                int starCount;
                int success, star_silver;
                // The text shows success when Badge is the default value and star_silver
                // otherwise. For example, success 3 with starCount 5 gives 3/5.
                Mission.GetStarCounts(out starCount, out success, out star_silver);
                // With zero stars both star elements are hidden and the text keeps its previous
                // value.
                bool missionHasStars = starCount > 0;
                StarText.gameObject.SetActive(missionHasStars);
                StarIcon.gameObject.SetActive(missionHasStars);
                if (missionHasStars) {
                    if (Mission.Badge == default(MissionBadge)) {
                        StarText.text = success + "/" + starCount;
                    } else {
                        StarText.text = star_silver + "/" + starCount;
                    }
                }
            }
        }
    }

    public override void OnClicked() {
        // && binds tighter than ||, so any mission below the maximum level, locked or not, opens
        // the guided page, as does an unlocked mission when the instrument is Any. Example: with
        // maximum 2, Level 1 goes guided and Level 2 falls through.
        if (Mission.Level < GetMaximumLevelForGuidedMissions() || ProfileManager.CurrentInstrument == Instrument.Any && !Mission.IsLocked) {
            GuidedMissionMenuPage.Show(Mission);
        } else if (Mission.IsLocked && !PrivarenSettings.DevelopmentMode) {
            // Play a sound effect so that everyone can hear the mission is locked
            MenuSounds.Play(MenuSounds.Sound.BUTTON_CLICK_NOT_AVAILABLE);
            // Locked missions outside development mode only get feedback and a skill test offer;
            // in development mode they reach base.OnClicked.
            LockedAnimation.Play();
            SuggestUnlockingSkillTest();
        } else {
            base.OnClicked();
        }
    }

    private void SuggestUnlockingSkillTest() {
        // Search for the skill test that may unlock the requested locked mission
        Mission skillTest = Mission.GetRelatedSkillTest();

        // No popup appears when there is no related skill test or the locked mission has no tasks.
        if (skillTest == null || Mission.Tasks.Count == 0) {
            return;
        }

        GenericChoicePopup.Show("This mission is locked", "Would you like to take a skill test to unlock this mission?",
            new[] { "Yes", "No" },
            choice =>
            {
                // Choice 0 is Yes. Mission is read when the answer arrives, and both answers are
                // logged.
                if (choice == 0)
                {
                    MissionMenuPage.Show(skillTest);
                }

                MissionData.LogSkillTestSuggested(Mission, skillTest, choice == 0);
            });
    }

    void Animate(bool animateMedal) {
        CheckmarkAnimation.Play();
        // Starts the band nearly transparent, then fades it over two seconds; ignoreTimeScale
        // false ties the fade to Time.timeScale.
        ColorExtensions.SetAlpha(Band, 0.01f);
        Band.CrossFadeAlpha(1.0f, 2.0f, false);
        if (animateMedal) {
            MedalAnimation.Play();
        }
    }

    /// <summary>
    /// Runs each frame and overrides the roots set in Populate, so an off-screen row has neither
    /// layout active.
    /// </summary>
    protected void Update() {
        bool isRectVisible = IsRectVisible();

        LockedRoot.SetActive(isRectVisible && Mission.IsLocked);
        UnlockedRoot.SetActive(isRectVisible && !Mission.IsLocked);
    }
}
