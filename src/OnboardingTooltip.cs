/*
 * Tooltip whose always-show requirement follows whether onboarding mode is on.
 */
using UnityEngine;

public class OnboardingTooltip: TooltipBase {
	public bool RequireAlwaysShow() {
		return OnboardingController.Instance.InOnboardingMode;
	}
}
