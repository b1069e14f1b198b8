/// <summary>
/// Popover modes: default, onboarding, unlock, and unlock reached from a mission.
/// </summary>
public enum PopoverMode
{
	Default,
	Onboarding,
	Unlock,
	UnlockFromMission,
}
