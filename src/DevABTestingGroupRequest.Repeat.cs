/*
 * Two developer-menu components. One copies a signup group name into Config when its toggle is on.
 * The other destroys its own GameObject in Start, so its persisted API URI and port preferences
 * are reached only through its static methods.
 */
using UnityEngine.UI;
using UnityEngine;

public class DevABTestingGroupRequest : MonoBehaviour
{
    public Toggle toggle;
    public string group;

    public void Request()
    {
        // When the toggle is off this call writes nothing, so any value already in Config stays as
        // it was.
        if (toggle.isOn)
            Config.DeveloperModeRequestForSignupGroup = group;
    }

}

public class DevAPISwitcher : MonoBehaviour
{
    public Toggle Default;
    public Toggle Prod;
    public Toggle Staging;
    public Toggle Dev;
    public Toggle Local;
    public InputField PortField;
    public GameObject Message;

    // Used to represent the currently used URL in the ApiListItem
    public UnityEngine.UI.Text DefaultApiLabel;
    public UnityEngine.UI.Text CurrentApiLabel;

    string initialApi;
    string currentApi = string.Empty;

    /// <summary>
    /// Both preferences are static, so every instance and the static methods read and reset the
    /// same stored values; their defaults are an empty URI and port "50030".
    /// </summary>
    static readonly PlayerPref<string> Api = new PlayerPref<string>("ManualApiUri", string.Empty);
    static readonly PlayerPref<string> Port = new PlayerPref<string>("ManualApiPortUri", "50030");

    void Start()
    {
        Destroy(gameObject);
    }

    public void ToggleClick(Toggle toggle)
    {
    }

    public void PortChanged(string input)
    {
    }

    void ChangeMessageVisibility()
    {
        Message.SetActive(Api.Value != initialApi);
    }

    public static void ResetApiPrefs()
    {
        Api.Reset();
        Port.Reset();
        Debug.LogFormat("ResetApiPrefs {0}", Api.Value);
    }

    public static string GetManualApi()
    {
        return Api.Value;
    }
}
