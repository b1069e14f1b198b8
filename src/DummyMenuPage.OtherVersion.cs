using UnityEngine;
	

	public class DummyMenuPage : MenuPage<DummyMenuPage> {

		public static void Show()
		{
			MenuPage<DummyMenuPage>.CreateInstance(null);
			MenuPage<DummyMenuPage>.Instance.Open();
		}

		public static void Hide()
		{
			if (MenuPage<DummyMenuPage>.Instance == null)
			{
				return;
			}

			MenuPage<DummyMenuPage>.Instance.Close();
		}

		protected override void Open() {
			base.Open();
#if UNITY_ANDROID || UNITY_IPHONE || UNITY_STANDALONE
			if (MainGameplayController.Instance != null && MainGameplayController.Instance.InMainGamePlay) {
				MainGameplayController.Instance.ShowVideoIfPresent(true);
			}
#endif
		}

		protected override void Close() {
			base.Close();
#if UNITY_ANDROID || UNITY_IPHONE || UNITY_STANDALONE
			if (MainGameplayController.Instance != null && MainGameplayController.Instance.InMainGamePlay) {
				MainGameplayController.Instance.ShowVideoIfPresent(false);
			}
#endif
		}
		
		public override void OnBackPressed() {
#if UNITY_ANDROID || UNITY_IPHONE || UNITY_STANDALONE
			if (MainGameplayController.Instance == null || !MainGameplayController.Instance.InMainGamePlay ||
			    MainGameplayController.Instance.InTuner) {
				return;
			}

			if (MiniGameMain.GameplayGame) {
				if (MiniGameMenus.IsPresentMenu || MiniGameMenus.IsEndMenu) {
					return;
				}
			}

			MainGameplayController.Instance.TogglePause();
#endif
		}
	}
