/*
 * Keeps a manually chosen API address and port in player preferences, which other code reads and
 * resets through the static helpers. The component itself destroys its own game object as soon as
 * it starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class DevAPISwitcher : MonoBehaviour
{
	public Toggle Default;
	public Toggle Prod;
	public Toggle Staging;
	public Toggle Dev;
	public Toggle Local;

	public InputField PortField;

	public GameObject Message;

	public Text DefaultApiLabel;
	public Text CurrentApiLabel;

	/// <summary>
	/// Both values live under fixed preference keys; the address defaults to empty and the port to
	/// "50030".
	/// </summary>
	static readonly PlayerPref<string> Api = new PlayerPref<string>("ManualApiUri", string.Empty);
	static readonly PlayerPref<string> Port = new PlayerPref<string>("ManualApiPortUri", "50030");

	private string initialApi;
	private string currentApi = string.Empty;

	private void Start()
	{
		Destroy(gameObject);
	}

	public void ToggleClick(Toggle toggle)
	{
	}

	public void PortChanged(string text)
	{
	}

	void ChangeMessageVisibility()
	{
		// The message is shown only while the stored address differs from initialApi.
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
