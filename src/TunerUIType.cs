/// <summary>
/// How the tuner page is opened; its name is passed on as the page's opening source.
/// </summary>
public enum TunerUIType
{
	Onboarding,
	Gameplay,
	DeepLink
}
