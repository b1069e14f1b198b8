/*
 * Once injected, starts a coroutine runner, waits one frame and shows an initial page. It then
 * selects the production API and logs in an existing user, showing the file menu on success and
 * the login page otherwise. On destroy it shuts down LanleTor and disposes the audio engine.
 */
using System.Collections;
using Zenject;
using UnityEngine;
using UnityEngine.SceneManagement;
using LanleTor;

namespace ContentTest
{
	public class Initializer : MonoBehaviour
	{
		private APIService userAuthentication;
		private PrivarenApi apiSelection;

		[Inject]
		public void Initialize(APIService userAuthentication, PrivarenApi apiSelection) {
			this.apiSelection = apiSelection;
			this.userAuthentication = userAuthentication;
		}

		private IEnumerator Start() {
			ComponentExtensions.CreateGameObjectWithComponent<CoroutineRunner>(transform);

			yield return null;

			InitialMenuPage.Show();

			apiSelection.Initialize(ApiType.Production);

			userAuthentication.LoginExistingUser(isAuthenticated => {
				InitialMenuPage.Hide();
				if (isAuthenticated)
					ContentTestFileMenuPage.Show();
				else
					ContentTestLoginMenuPage.Show();
			});
		}

		void OnDestroy()
		{
			LanleTor.Instance.Shutdown();
			// The null-conditional skips disposal when no audio engine instance exists.
			AudioEngine.Instance?.Dispose();
		}
	}
}
