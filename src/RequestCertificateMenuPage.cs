/*
 * Shows a form for requesting a certificate, prefilled from the current profile, and posts it to
 * /profile/certificate. ShowInstance resets requestParams with the request type, adding
 * instrument, syllabus path and level for the levelup type. The three change handlers then hold a
 * name or email key only while the typed value differs from the profile. UpdateSubmitButton allows
 * submitting only with non-empty names and a valid email. A successful response writes the edits
 * back to the profile and passes the callback on to CertificateSentMenuPage, while a 400 response
 * can show the server's email message.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;

/**
 * Page to show request certificate
 */
public class RequestCertificateMenuPage : AnimatedMenuPage<RequestCertificateMenuPage>
{
    /** Certificate confimed callback */
    private Action callback;

    /** Certificate request parameters */
    private DictionaryData requestParams;
    public InputField FirstName;
    public InputField LastName;
    public InputField Email;
    public Text EmailError;
    public GameObject SubmitButton;
    public Color EnabledColor;
    public Color DisabledColor;

    /**
     * Enable MGPM keyboard input
     */
    private static void EnableMGPMKeyboardInput()
    {
        // The handler is looked up under PrivarenInitializer's children. If there is none, nothing
        // is toggled.
        KeyboardInputHandler component = (KeyboardInputHandler)PrivarenInitializer.Instance.GetComponentInChildren(typeof(KeyboardInputHandler));
        if (component != null)
        {
            component.enabled = true;
        }
    }

    /**
     * Disable MGPM keyboard input
     */
    private static void DisableMGPMKeyboardInput()
    {
        KeyboardInputHandler component = (KeyboardInputHandler)PrivarenInitializer.Instance.GetComponentInChildren(typeof(KeyboardInputHandler));
        if (component != null)
        {
            component.enabled = false;
        }
    }

    /**
     * Shows the certificate request page
     *
     * @param type certificate request type (song/levelup)
     * @param instrument certificate request instrument
     * @param syllabusPath certificate request syllabus path
     * @param level certificate request level
     * @param onRequested callback when certificate is requested
     */
    public static void Show(string type, Instrument instrument, string syllabusPath, int level, Action onRequested = null)
    {
        CreateInstance();
        Instance.ShowInstance(type, instrument, syllabusPath, level, onRequested);
    }

    /**
      * Shows the certificate request page (non-static)
      *
      * @param type certificate request type (song/levelup)
      * @param instrument certificate request instrument
      * @param syllabusPath certificate request syllabus path
      * @param level certificate request level
      * @param onRequested callback when certificate is requested
      */
    private void ShowInstance(string type, Instrument instrument, string syllabusPath, int level, Action onRequested)
    {
        callback = onRequested;

        // The keyboard handler stays off while the page is open; Close and the success path in
        // OnCertificateRequestFinished turn it back on.
        DisableMGPMKeyboardInput();
        Open();
        // A fresh dictionary on each show, so edits from an earlier opening are not sent again.
        requestParams = new DictionaryData(false);

        requestParams.Add("type", type);
        if (type == "levelup")
        {
            requestParams.Add("instrument", instrument.ApiString());
            requestParams.Add("syllabus_path", SyllabusPath.ToApiString(syllabusPath, instrument, false));
            requestParams.Add("level", level);
        }

        var current = ProfileManager.Instance.Current;
        var first_name = current.FirstName;
        if (!string.IsNullOrEmpty(first_name))
        {
            FirstName.text = first_name;
        }

        var last_name = current.LastName;
        if (!string.IsNullOrEmpty(last_name))
        {
            LastName.text = last_name;
        }

        // Email is prefilled only for non-dummy profiles; for a dummy user the field keeps
        // whatever text it already had.
        if (!current.IsDummyUser)
        {
            Email.text = current.Email;
        }

        // Brings the button and error state in line with the prefilled text before any edit.
        UpdateSubmitButton();
    }

    /**
     * Closes this page with animation
     */
    protected override void Close()
    {
        // Stops any coroutines still running on this page before it closes.
        StopAllCoroutines();

        base.Close();

        EnableMGPMKeyboardInput();

        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Recolors every Image and Text on target and its children, target itself included.
    /// </summary>
    private void ChangeColor(GameObject target, Color imageColor, Color textColor)
    {
        var Images = target.GetComponentsInChildren<Image>();
        var Labels = target.GetComponentsInChildren<Text>();

        foreach (var image in Images)
        {
            image.color = imageColor;
        }
        foreach (var label in Labels)
        {
            label.color = textColor;
        }
    }

    public void FirstNameChanged(string firstName)
    {
        // Only a non-empty value that differs from the profile is kept: with profile name "X",
        // typing "XY" stores first_name, while typing "X" again or clearing the field removes it,
        // so unchanged fields are not posted.
        if (!string.IsNullOrEmpty(firstName) && firstName != ProfileManager.Instance.Current.FirstName)
        {
            requestParams.Set("first_name", firstName);
        }
        else if (requestParams.ContainsKey("first_name"))
        {
            requestParams.Remove("first_name");
        }

        UpdateSubmitButton();
    }

    public void LastNameChanged(string lastName)
    {
        // Same rule as FirstNameChanged, applied to last_name.
        if (!string.IsNullOrEmpty(lastName) && lastName != ProfileManager.Instance.Current.LastName)
        {
            requestParams.Set("last_name", lastName);
        }
        else if (requestParams.ContainsKey("last_name"))
        {
            requestParams.Remove("last_name");
        }

        UpdateSubmitButton();
    }

    public void EmailChanged(string email)
    {
        // Validity is not checked here, so a differing invalid email still sits in requestParams
        // while UpdateSubmitButton keeps the button disabled.
        if (!string.IsNullOrEmpty(email) && email != ProfileManager.Instance.Current.Email)
        {
            requestParams.Set("email", email);
        }
        else if (requestParams.ContainsKey("email"))
        {
            requestParams.Remove("email");
        }

        UpdateSubmitButton();
    }

    /**
     * Updates submit UI button accordingly
     */
    public void UpdateSubmitButton()
    {
        bool emailIsValid = ProfileManager.Instance.IsEmailValid(Email.text);
        // The state is judged from the field text, not from requestParams, so prefilled unchanged
        // values still count toward enabling.
        bool canSubmit = !string.IsNullOrEmpty(FirstName.text) && !string.IsNullOrEmpty(LastName.text) && emailIsValid;

        ChangeColor(SubmitButton,
            canSubmit ? EnabledColor : DisabledColor,
            Color.white);

        SubmitButton.GetComponent<Button>().interactable = canSubmit;

        // An empty email hides the error rather than flagging it; a non-empty one shows "invalid"
        // exactly when the check fails.
        if (string.IsNullOrEmpty(Email.text))
        {
            EmailError.gameObject.SetActive(false);
        }
        else
        {
            if (!emailIsValid)
            {
                EmailError.text = "invalid";
            }
            EmailError.gameObject.SetActive(!emailIsValid);
        }
    }

    /**
     * Updates local profile with newly changed values
     */
    private void UpdateLoadedProfile()
    {
        var profile = ProfileManager.Instance.Current;

        bool profileChanged = false;
        // Only keys added by the change handlers are present, so only edited fields are copied,
        // and listeners are notified at most once.
        if (requestParams.ContainsKey("first_name"))
        {
            profile.FirstName = (string)requestParams["first_name"];
            profileChanged = true;
        }
        if (requestParams.ContainsKey("last_name"))
        {
            profile.LastName = (string)requestParams["last_name"];
            profileChanged = true;
        }
        if (requestParams.ContainsKey("email"))
        {
            profile.SetEmail((string)requestParams["email"]);
            profileChanged = true;
        }

        if (profileChanged)
        {
            ProfileManager.Instance.NotifyProfileChanges();
        }
    }

    /**
     * Request to generate the certificate by posting requestParams
     */
    public void SendCertificateRequest()
    {
        // Hides an error left by an earlier failed attempt.
        EmailError.gameObject.SetActive(false);
        GenericWaitingScreen.StartWaiting(gameObject, "Your certificate is being generated...");

        var request = new ApiRequest("/profile/certificate", HTTPMethods.Post);
        // Sends every collected key: type always, the levelup details when set, and only the
        // edited name or email fields.
        foreach (KeyValuePair<string, object> requestParam in requestParams)
        {
            request.AddParameter(requestParam.Key, requestParam.Value);
        }
        request.Execute(OnCertificateRequestFinished);
    }

    /**
     * Called when certificate generation has finished
     * @param response response of the certificate request
    **/
    void OnCertificateRequestFinished(ApiResponse response)
    {
        // The waiting screen is stopped before branching, so it clears on both failure and
        // success.
        GenericWaitingScreen.StopWaiting(gameObject);
        if (!response.IsSuccess)
        {
            Debug.LogError("Certificate request failed: " + response.Message);
            // On 400 the response data is read as per-field messages and only an email message is
            // shown; other failures are only logged, and the page stays open for another try.
            if (response.Status == 400)
            {
                var fieldErrors = response.DataAsDictionary();
                if (fieldErrors.ContainsKey("email"))
                {
                    EmailError.gameObject.SetActive(true);
                    EmailError.text = (string)fieldErrors["email"];
                }
            }
        }
        else
        {
            // The profile changes only after the server has accepted the request.
            UpdateLoadedProfile();
            EnableMGPMKeyboardInput();
            // base.Close skips this class's Close override, so the keyboard handler is re-enabled
            // just above, and the callback runs later when CertificateSentMenuPage closes.
            base.Close();
            CertificateSentMenuPage.Show(callback);
        }
    }
}
