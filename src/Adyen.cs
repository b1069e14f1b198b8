/*
 * Bridges card encryption to an Android Java wrapper: Awake builds the wrapper with a test or
 * production public key and this GameObject's name, and EncryptCardInfo passes the five card
 * fields to it. Outcomes arrive through the two private handlers, which raise the public events.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Adyen : MonoBehaviour
{
    private static string prodKey = "ADYEN_PRODUCTION_PUBLIC_KEY";
    private static string testKey = "ADYEN_TEST_PUBLIC_KEY";

    private AndroidJavaObject adyenWrapper;

    public void EncryptCardInfo(string citizenIdentificationNumber, string securityCode, string expiryTime, string cardNumber, string holderName)
    {
        // adyenWrapper is only assigned in Awake, so calling this earlier throws a
        // NullReferenceException.
        adyenWrapper.Call("encryptCardInfo", citizenIdentificationNumber, securityCode, expiryTime, cardNumber, holderName);
    }

    /// <summary>
    /// The empty default delegate lets the event be raised with no subscribers without a null
    /// check.
    /// </summary>
    public event EncryptionHandler EncryptionSucceeded = delegate { };

    public event EncryptionHandler EncryptionFailed = delegate { };

    private void Awake()
    {
        // The using blocks dispose these Java references on exit; only adyenWrapper outlives
        // Awake.
        using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
        using (var context = currentActivity.Call<AndroidJavaObject>("getApplicationContext"))
        {
            var key = ApiAddresses.IsUsingProductionApi ? prodKey : testKey;
            adyenWrapper = new AndroidJavaObject("com.privaren.adyenwrapper.AdyenWrapper", key, gameObject.name);
        }
    }

    private void OnEncryptionSucceeded(string encryptedData)
    {
        EncryptionSucceeded(encryptedData);
    }

    private void OnEncryptionFailed(string error)
    {
        Debug.LogError(error);
        // The raw error goes to the log only; subscribers always receive this fixed text instead.
        EncryptionFailed("Error processing credit card information");
    }

    public delegate void EncryptionHandler(string message);
}
