using Evaluation;
using UniRx;
using UnityEngine;

namespace ContentTest
{
	/// <summary>
	/// Intermediate base class for ContentTest menu pages.
	/// </summary>
	public class ContentTestMenuPage : MenuPageBase
	{
		/// <summary>
		/// Common success handler to show the files page return to pages
		/// </summary>
		public void HandleSuccess()
		{
			// Both handlers switch pages through the static Show of the target page type.
			SimpleMenuPage<ContentTestFileMenuPage>.Show();
		}

		/// <summary>
		/// Common logout handler to show the login page
		/// </summary>
		public void HandleLogout()
		{
			SimpleMenuPage<ContentTestLoginMenuPage>.Show();
		}
	}
}
