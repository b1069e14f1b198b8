/*
 * Draws a syllabus mission row in locked, unlocked, or completed form. For finished missions it
 * colors the band, checkmark and stars by badge and shows star counts. It plays unlock, completion
 * and medal animations when repopulated with animation. Clicking a locked row plays a refusal cue
 * and may offer the unlocking skill test. Each frame, the locked and unlocked roots stay active
 * only while the row is on screen.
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

	public GameObject CompleteRoot;
	public Image CheckmarkBadge;
	public Image CheckmarkIcon;
	public AnimateOnEnable CheckmarkAnimation;
	public Text StarText;
	public Image StarIcon;
	public Image Band;

	protected override void Populate(bool animate) {
		base.Populate(animate);

		// When animating a row whose locked view is still showing but the mission is now unlocked,
		// the unlock animation plays instead of the roots being switched here.
		if (animate && LockedRoot.activeSelf && !Mission.IsLocked) {
			UnlockedAnimation.Play();
		} else {
			LockedRoot.SetActive(Mission.IsLocked);
			UnlockedRoot.SetActive(!Mission.IsLocked);
		}

		if (Mission.IsLocked) {
			LockedTitle.text = Mission.Title;
		} else {
			UnlockedTitle.text = Mission.Title;

			bool missionComplete = Mission.CompletionRate >= 1.0f;
			// True when the mission is complete now but the progress slider was still active,
			// meaning the row was incomplete at the last populate.
			bool wasCompleteBefore = missionComplete && ProgressSlider.gameObject.activeSelf;

			ProgressSlider.gameObject.SetActive(!missionComplete);
			CompleteRoot.SetActive(missionComplete);

			if (!missionComplete) {
			    MedalGold.gameObject.SetActive(false);
			    MedalSilver.gameObject.SetActive(false);
			    ProgressSlider.value = Mission.CompletionRate;
			} else {
			    if (animate) {
			        // A medal animation plays only when the badge's medal image is not yet active,
			        // so repopulating an already-awarded row does not replay it.
			        if (!MedalSilver.gameObject.activeSelf && Mission.Badge == Badge.Silver
			            || !MedalGold.gameObject.activeSelf && Mission.Badge == Badge.Gold) {
			            Animate(true);
			        } else if (wasCompleteBefore) {
			            // Animate from incomplete to complete:
			            Animate(false);
			        }
			    }

			    Color medalColor;
			    Color bandColor;
			    Color checkBackgroundColor;
			    Color checkColor;

			    if (Mission.Badge == Badge.Gold) {
			        MedalGold.gameObject.SetActive(true);
			        MedalSilver.gameObject.SetActive(false);
			        medalColor = Palette.Medal.Gold;
			        bandColor = Palette.Medal.Gold;
			        checkBackgroundColor = Palette.Medal.Gold;
			        checkColor = Palette.Medal.Gold;
			    } else if (Mission.Badge == Badge.Silver) {
			        MedalGold.gameObject.SetActive(false);
			        MedalSilver.gameObject.SetActive(true);
			        medalColor = Palette.Medal.Gold;
			        bandColor = Palette.Medal.Silver;
			        checkBackgroundColor = Palette.Medal.Silver;
			        checkColor = Palette.Medal.Silver;
			    } else {
			        medalColor = Palette.Medal.Silver;
			        bandColor = Palette.Green;
			        checkBackgroundColor = Palette.Grey7;
			        checkColor = Palette.Green;
			    }

			    StarText.color = medalColor;
			    StarIcon.color = medalColor;
			    Band.color = bandColor;
			    CheckmarkBadge.color = checkBackgroundColor;
			    CheckmarkIcon.color = checkColor;

			    int min, current, max;
			    Mission.GetStarCounts(out min, out current, out max);

			    // min of zero means the mission has no star threshold, so the star text and icon
			    // are hidden.
			    bool isMedalEligible = min > 0;
			    StarText.gameObject.SetActive(isMedalEligible);
			    StarIcon.gameObject.SetActive(isMedalEligible);
			    if (isMedalEligible) {
			        if (Mission.Badge == Badge.None) {
			            // Without a badge the text shows progress toward the threshold; for
			            // example, current 2 and min 3 gives "2/3". With a badge it shows max
			            // instead.
			            StarText.text = current + "/" + min;
			        } else {
			            StarText.text = max + "/" + min;
			        }
			    }
			}
		}
	}

	public override void OnClicked() {
		// In development mode, locked missions open like unlocked ones.
		if (Mission.IsLocked && ! AppState.DevelopmentMode) {
			UISounds.Play(UISounds.Effect.BUTTON_CLICK_NOT_AVAILABLE, 1f, false);
			LockedAnimation.Play();
			SuggestUnlockingSkillTest();
		} else {
			base.OnClicked();
		}
	}

    private void SuggestUnlockingSkillTest() {
    	SyllabusMission SkillTest = Mission.GetUnlockingSkillTest();
    	// The popup is offered only when an unlocking skill test exists and the locked mission has
    	// tasks.
    	if (SkillTest != null && Mission.Tasks.Count > 0) {
	        GenericChoicePopup.Show(
	            "This mission is locked",
	            "Would you like to take a skill test to unlock this mission?",
	            new string[] {"Yes", "No"},
	            choice => {
	                // Index 0 is "Yes", which opens the skill test. Either answer is logged.
	                if (choice == 0) {
                        MissionMenuPage.Show(SkillTest);
					}
                    MissionAnalyticsUtil.SkillTestSuggested(Mission, SkillTest, choice == 0);
	            },
	            false
	        );
		}
	}

	private void Animate(bool showMedal) {
		CheckmarkAnimation.Play();
		// Band's alpha is set low, then cross-faded to 1 over two seconds.
		Band.Opaque(0.01f);
		Band.CrossFadeAlpha(1.0f, 2.0f, false);
		if (showMedal) {
		    MedalAnimation.Play();
		}
	}

    protected void Update() {
        // Because roots are deactivated off screen, the activeSelf checks in Populate see
        // off-screen rows as inactive.
        bool shouldBeActive = IsRectVisible();
        LockedRoot.SetActive(shouldBeActive && Mission.IsLocked);
        UnlockedRoot.SetActive(shouldBeActive && !Mission.IsLocked);
    }
}
