using UnityEngine;

namespace ContentTest
{
	/// <summary>
	/// Parent of the content-test tool's page behaviours (ContentTestMenuPage); its users call none
	/// of its members.
	/// </summary>
	public abstract class MenuPageBase : MonoBehaviour
	{
	}
}
