/// <summary>
/// Music genre a player picks (onboarding, song selection); None when nothing is chosen. Free is the
/// genre whose songs play without a licence.
/// </summary>
public enum Genre
{
	None,
	Free,
	Rock,
	Pop,
	Country,
	Classical
}
