using UnityEngine;

/// <summary>
/// Sample menu page. Do not use!
/// </summary>
public class SampleMenuPage : SimpleMenuPage<SampleMenuPage>
{
	protected override void Awake()
	{
		base.Awake();
		Debug.LogError("Error: SampleMenuPage has been used! Create your own menu page class for " + gameObject.name);
		// Opens anyway after logging, so the page still appears.
		Open();
	}
}
