using System;

/// <summary>
/// The result a native plugin call hands back as JSON: whether it succeeded, the error when it did
/// not, the activity the user picked (sharing), and the token of the call it answers.
/// </summary>
[Serializable]
public class NativePluginSingleArgResult
{
	public bool success;
	public string error;
	public string activity;
	public string token;
}
