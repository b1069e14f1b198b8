using Zenject;

namespace ContentTest {
    // This class is intended to act as the dedicated on-top overlay menu that describes the exercise
    // and allows for actions like "reload" or laod new exercise
    public class ContentTestMainOverlay : MenuPage<ContentTestMainOverlay> {
        
        private MainController mainController;
        
        [Inject]
        public void Initialize(MainController mainController) {
            this.mainController = mainController;
        }
        
        public void HandleBackButtonPressed() {
            mainController.GoBackToFileSelection();
        }

        public static void Show() {
            CreateInstance().Open();
        }

        public static void Hide() {
            // Closing is skipped when no instance exists, so Hide can be called when the overlay
            // was never opened.
            if (Instance == null) {
                return;
            }

            Instance.Close();
        }
    }
}
