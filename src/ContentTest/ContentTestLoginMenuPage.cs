/*
 * Login page that sends the trimmed user id and the password to the authentication service behind
 * a waiting screen. Success hides the page and tells the result handler. A rejected login or a
 * thrown error shows a message. A dropdown, filled at injection, picks which API the later
 * requests go to.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;


namespace ContentTest { 
  public class ContentTestLoginMenuPage : SimpleMenuPage<ContentTestLoginMenuPage> {

    public NativeEditBox UserIdInput;
    public NativeEditBox PasswordInput;
    public Text ErrorMessage;

    public Dropdown ApiSelectionDropdown;

    private APIService userAuthentication;
    private ContentTestMenuPage authenticationResultHandler;
    private PrivarenApi apiSelection;

    private void Start() {
      // Puts the cursor in the user id box as soon as the page starts.
      UserIdInput.SetFocus(true);
    }

    [Inject]
    public void Initialize(APIService userAuthentication,
      ContentTestMenuPage authenticationResultHandler, 
      PrivarenApi apiSelection) {
      this.userAuthentication = userAuthentication;
      this.authenticationResultHandler = authenticationResultHandler;
      this.apiSelection = apiSelection;

      ApiSelectionDropdown.ClearOptions();
      // The dropdown's option order matches the API indices, so the selected index can be passed
      // straight to SelectApi.
      ApiSelectionDropdown.AddOptions(this.apiSelection.GetApiOptions());
      ApiSelectionDropdown.value = this.apiSelection.GetCurrentApiIndex();
    }

    public void ConfirmInputs() {
      // Only the user id is trimmed; the password is sent exactly as typed.
      GenericWaitingScreen.ShowFor<ApiResponse>(userAuthentication.Login(UserIdInput.text.Trim(),
        PasswordInput.text), OnLoginFinished, e => ErrorMessage.text = e.Message,
        "Logging in...");
    }

    public void HandleUserIdInputDone() {
      // Moves focus on to the password box once the user id is entered.
      PasswordInput.SetFocus(true);
    }

    public void HandleApiSelectionChanged(int index) {
      apiSelection.SelectApi(index);
    }

    /// <summary>
    /// A response that is not a success shows a fixed hint and turns the message object on; the
    /// exception path in ConfirmInputs only sets the text.
    /// </summary>
    private void OnLoginFinished(ApiResponse result) {
      if (result.IsSuccess) {
        SimpleMenuPage<ContentTestLoginMenuPage>.Hide();
        authenticationResultHandler.HandleSuccess();
      } else {
        ErrorMessage.text = "Please check your username/email and password";
        ErrorMessage.gameObject.SetActive(true);

      }
    }
  }
}
