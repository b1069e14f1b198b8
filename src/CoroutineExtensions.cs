/*
 * Collects unrelated Unity helpers. It covers delayed callbacks that run at once on an inactive
 * object, callbacks whose target is held weakly, a loader that lets overlapping coroutine callers
 * share one load, and a piano weight download where only the latest instrument request counts. It
 * also covers tolerant value conversion, a startup dependency check with an error popup, and two
 * development-mode UI behaviours. DSPInstUtils and DevMonitor both reach the evaluator through
 * LanleTor.Instance.GetExerciseSong().GetWelEvaluator().
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

public static class CoroutineExtensions
{
	/// <summary>
	/// Waits delay seconds through WaitForSeconds, so scaled game time applies. A literal such as 2
	/// binds to the int overload below and counts frames; 2f waits seconds.
	/// </summary>
	public static Coroutine SafelyStartDelayedCoroutine(this MonoBehaviour behaviour, float delay, Action callback)
	{
		// StartCoroutine cannot run on an inactive object, so the callback runs synchronously
		// before this method returns. The caller then gets null rather than a Coroutine it could
		// stop.
		if (!behaviour.gameObject.activeInHierarchy)
		{
			// Hack for cases where our behaviour is not active, as regular coroutine could not be started.
			callback();
			return null;
		}
		return behaviour.StartCoroutine(WaitAndCallback(delay, callback));
	}

	/// <summary>
	/// Waits delay frames: each yield return null resumes one frame later, so delay 3 fires three
	/// frames after the start. A delay of 0 or less fires during the StartCoroutine call itself.
	/// </summary>
	public static Coroutine SafelyStartDelayedCoroutine(this MonoBehaviour behaviour, int delay, Action callback)
	{
		if (!behaviour.gameObject.activeInHierarchy)
		{
			// Hack for cases where our behaviour is not active, as regular coroutine could not be started.
			callback();
			return null;
		}
		return behaviour.StartCoroutine(BurnFramesAndCallback(delay, callback));
	}

	private static IEnumerator WaitAndCallback(float delay, Action callback)
	{
		yield return new WaitForSeconds(delay);
		callback();
	}

	private static IEnumerator BurnFramesAndCallback(int delay, Action callback)
	{
		for (int i = 0; i < delay; i++)
		{
			yield return null;
		}
		callback();
	}
}

/// <summary>
/// The returned Action holds its target only through a WeakReference, so the target can still be
/// collected. The callback should reach the target through its first parameter, because a lambda
/// that captures the target holds it strongly via _callback.
/// </summary>
public class WeakCallback<TObj, TData> where TObj: UnityEngine.Object
{
    private readonly WeakReference _obj;
    private readonly Action<TObj, TData> _callback;
    
    private WeakCallback(TObj target, Action<TObj, TData> callback)
    {
        _obj = new WeakReference(target);
        _callback = callback;
    }    

    public static Action<TData> MakeAction(TObj target, Action<TObj, TData> callback)
    {
        var cb = new WeakCallback<TObj, TData>(target, callback);
        return cb.Call;
    }

    private void Call(TData args)
    {
        // The type constraint makes this use UnityEngine.Object's overloaded comparison, so a
        // destroyed object counts as null and the call is skipped.
        var typedObj = _obj.Target as TObj;
        if (typedObj != null)
        {
            _callback(typedObj, args);
        }
    }
}

public static class WeakCallbackExtensions
{
    public static Action<TData> MakeAction<TObj, TData>(TObj target, Action<TObj, TData> callback) where TObj : UnityEngine.Object
    {
        return WeakCallback<TObj, TData>.MakeAction(target, callback);
    }
}



/// <summary>
/// Lets overlapping Load calls on one instance share a single run of the start coroutine, with
/// later callers waiting for it. Whether anything is loaded is decided only by the checkLoaded
/// delegate.
/// </summary>
public class AsyncLoader<TCoroutineParam>
{
    private bool _loading = false;
    private readonly Func<TCoroutineParam, IEnumerator> _startCoroutine;
    private readonly Func<bool> _checkLoaded;
    public AsyncLoader(Func<TCoroutineParam, IEnumerator> startCoroutine, Func<bool> checkLoaded)
    {
        _startCoroutine = startCoroutine;
        _checkLoaded = checkLoaded;
    }

    public bool IsLoaded
    {
        get { return _checkLoaded(); }
    }


    /// <summary>
    /// Must be run as a coroutine. The callback gets IsLoaded evaluated after the wait, so a load
    /// that finished without success reports false.
    /// </summary>
    public IEnumerator Load(Action<bool> callback, TCoroutineParam parameter)
    {
        if (!IsLoaded)
        {
            // A waiting caller's parameter is ignored; it polls once per frame until the running
            // load clears _loading after its nested coroutine ends.
            if (_loading)
            {
                while (_loading) yield return null;
            }
            else
            {
                _loading = true;
                yield return _startCoroutine(parameter);
                _loading = false;
            }
            
        }
        
        if (callback != null)
        {
            callback(IsLoaded);
        }

    }
}

public class DSPInstUtils
{
    private const string DSP_DATA_FOLDER = "/DSPData/";
    private const string DSP_INST_FILE = "PianoWeights202.bin";
    private static int _instrumentRequestId = 0;
   

    
    public static void SetUpDNNModelWhenChangingInstrument(Drasaren.WelEvaluator.WelEvaluator welEvaluator, Instrument instrument)
    {
        // Incremented on every call, early returns included. A download whose response arrives
        // after any later call is therefore discarded, so the latest request wins.
        int requestId = ++_instrumentRequestId;
        if (instrument == welEvaluator.SelectedInstrument)
        {
            return;
        }

        // for guitar or drums, directly set inst
        bool shouldTryDnnMode = instrument == Instrument.Piano && VariableDeclarations.Dsp.DNNEvaluationForPiano.Value;
        if (!shouldTryDnnMode)
        {
            LanleTor.Instance.GetExerciseSong().GetWelEvaluator().SetEvaluatedInstrument(instrument);
            return;
        }

        // otherwise, we should try DNN mode for piano
        if (welEvaluator.DNNEvaluatorExists())
        {
            LanleTor.Instance.GetExerciseSong().GetWelEvaluator().SetEvaluatedInstrument(instrument);
            return;
        }
        // download DNN model file now
        var loadWeightFile = new ApiRequest(DSP_DATA_FOLDER + DSP_INST_FILE, BestHTTP.HTTPMethods.Get, PrivarenSettings.CloudFrontBaseUrl, true);
        // On failure the instrument is still set, without weights, which is the same setup used
        // when DNN mode is not tried.
        loadWeightFile.Execute(
            responseDspInstWeights =>
            {
                if (requestId != _instrumentRequestId)
                {
                    return;
                }
                if (responseDspInstWeights.IsSuccess)
                {
                    Debug.Log("Weight download Succeeded");
                    var weightsData = responseDspInstWeights.RawResponse;
                    LanleTor.Instance.GetExerciseSong().GetWelEvaluator().SetEvaluatedInstrument(instrument, weightsData);


                }
                else {
                    Debug.Log($"Weight download failed: {responseDspInstWeights}");
                    LanleTor.Instance.GetExerciseSong().GetWelEvaluator().SetEvaluatedInstrument(instrument);
                }
            });
    }
}

public class DataConversionUtils
{
    /// <summary>
    /// Returns data unchanged when it is already a T. Otherwise it converts with the invariant
    /// culture, so "3.5" becomes 3.5 as a double in any locale. A failed conversion yields
    /// defaultValue or throws, and null data throws even when a default is allowed.
    /// </summary>
    public static T Get<T>(object data, bool useDefaultIfException = false, T defaultValue = default(T))
    {
        if (data == null)
            throw new Exception("The given data is null!");
        try
        {
            if (data is T)
                return (T)data;
            data = Convert.ChangeType(data, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
        catch
        {
            data = null;
        }

        if (useDefaultIfException && data == null)
            data = defaultValue;
        else if (data == null)
            throw new Exception("Data couldn't be found or converted into " + typeof(T).Name);

        return (T)data;
    }

    /// <summary>
    /// Applies the same conversion to one entry. A missing key throws unless useDefaultIfException
    /// is set; in that case value stays null from TryGetValue and defaultValue is returned.
    /// </summary>
    public static T Get<T>(Dictionary<string, object> data, string key, bool useDefaultIfException = false, T defaultValue = default(T))
    {
        if (key == null)
            throw new Exception("The given Key is null!");
        if (data == null)
            throw new Exception("The given data is null! Key: " + key);
        object value;
        if (data.TryGetValue(key, out value))
        {
            try
            {
                if (value is T)
                    return (T)value;
                value = Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                value = null;
            }
        }
        else if (!useDefaultIfException)
            throw new Exception("Key '" + key + "' couldn't be found");

        if (useDefaultIfException && value == null)
            value = defaultValue;
        else if (value == null)
            throw new Exception("Key '" + key + "' couldn't be converted into " + typeof(T).Name);

        return (T)value;
    }

    public static string EncodeToBase64(string source)
    {
        byte[] bytesToEncode = System.Text.Encoding.UTF8.GetBytes(source);
        return System.Convert.ToBase64String(bytesToEncode);
    }


    /// <summary>
    /// Takes the first run of three digits: "take12345" matches "123" and returns 123, while "v42"
    /// has no match and returns 0.
    /// </summary>
    public static int ExtractNumberFromString(string srcStr)
    {
        
        int parsedNumber = 0;
        string numberStr = System.Text.RegularExpressions.Regex.Match(srcStr, @"\d\d\d").Value;
        if (!string.IsNullOrEmpty(numberStr)) {
            parsedNumber = Convert.ToInt32(numberStr);
        }
        
        return parsedNumber;
    }


    public static List<T> ConvertListItemTypesTo<T>(List<object> srcList) where T : class
    {
        var dstList = new List<T>();

        for (int i = 0; i < srcList.Count; i++)
        {
            dstList.Add(Get<T>(srcList[i]));
        }
        return dstList;
    }
}

internal static class DependencyChecker
{
    private const string SupportUrl = "https://support.example";

    [DllImport("Mfplat.dll")]
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    private static extern Int64 MFGetSystemTime();

    public static DependencyCheckResult CheckDependencies()
    {
        var result = new DependencyCheckResult
        {
            CanLoadDSP = true,
            CanLoadMediaFoundation = true
        };
        try
        {
            // Reading DSPTime.Now is the probe; if the native DSP code cannot load, the access
            // throws and CanLoadDSP is cleared.
            DSPTime now = DSPTime.Now;
        }
        catch (Exception)
        {
            result.CanLoadDSP = false;
        }
        return result;
    }

    public static bool HandleCheckResult(DependencyCheckResult result)
    {
        if (!result.IsOk)
        {
            string title = "Problem with starting Privaren";
            string message = "We are not quite sure why this is happening, sorry! Please contact support.";
            string[] options = new string[] { "Contact support" };
            GenericChoicePopup.Show(title, message, options, OnErrorPopupClosed, false);
            ErrorReporter.ReportStartupFailure("Unknown issue");
            return false;
        }
        return true;
    }

    /// <summary>
    /// choice is an index into the popup's options, so 0 means "Contact support". Any other or null
    /// choice skips the link, and the application quits either way.
    /// </summary>
    private static void OnErrorPopupClosed(int? choice)
    {
        if (choice == 0)
        {
            Application.OpenURL(SupportUrl);
        }
        Application.Quit();
    }

    public struct DependencyCheckResult
    {
        public bool CanLoadDSP;
        public bool CanLoadMediaFoundation;

        public bool IsOk
        {
            get { return CanLoadDSP && CanLoadMediaFoundation; }
        }
    }
}

/// <summary>
/// Averages FPS over 60-frame windows, broadcasts the value and shows latency or recording status.
/// While CheatModeWithPerfectScores is on, the overlay is hidden and its texts stop updating.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class DevMonitor : MonoBehaviour
{
    /// <summary>
    /// The frames per second of the application.
    /// </summary>
    public float FPS { get; private set; }

    /// <summary>
    /// Broadcast event for the FPS updates
    /// </summary>
    public static event Action<float> FPSUpdateEvent;

    private float accumulatedFrameTime;
    private int frameCount;

    [SerializeField]
    private Text FPSDisplayText;
    
    [SerializeField]
    private Text playbackStatusText;

    [SerializeField]
    private Text VersionInfoText;

    private CanvasGroup canvasGroup;

    /// <summary>
    /// ApiAddress must contain "//"; the text after it is shown next to the app version, and an
    /// address without it throws on index [1].
    /// </summary>
    private void Awake()
    {
        // Network info
        VersionInfoText.text = string.Format("{0} - {1}", PrivarenSettings.ApiAddress.Split(new[] { "//" }, StringSplitOptions.None)[1], UpdateInformation.GetAppVersionString());
    }

    private void OnEnable()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    private void Update()
    {
        // Calculate FPS
        accumulatedFrameTime += Time.deltaTime;
        frameCount++;

        // 60 frames spanning 1.2 seconds give 60 / 1.2 = 50 FPS, which the n1 format displays as
        // "50.0".
        if (frameCount >= 60)
        {
            FPS = frameCount / accumulatedFrameTime;
            // Restart count
            frameCount = 0;
            accumulatedFrameTime = 0;

            OnFPSUpdate();
            var cheatWithPerfectScores = PrivarenSettings.CheatModeWithPerfectScores;
            if (cheatWithPerfectScores) {
                return;
            } else {
                FPSDisplayText.text = FPS.ToString("n1");
                var welEvaluator = LanleTor.Instance.GetExerciseSong().GetWelEvaluator();

                var records = welEvaluator.recordPerformances;
                if (records) {
                    playbackStatusText.text = $"RECORDING PERFORMANCES\nUse headphones and do not pause during performance.\nYou can re-start the song at any time.\nSend 'perfect'/flawless performances from DevMenu.";
                } else {
 
                    playbackStatusText.text = $"Playback to mic delay\nCurrent: {LatencyManager.RoundTripLatency.TotalMilliseconds} ms\nReliablity: {welEvaluator.roundTripLatencyEstimateReliability}\nPlayback audible: {LatencyManager.PlaybackAudibleInMic}\nDefault w/ headphones: {LatencyManager.NonAdaptingRoundTripLatency.TotalMilliseconds} ms";
                }
            }
           
        }
    }

    /// <summary>
    /// Hides through the CanvasGroup instead of deactivating the object, so Update keeps running
    /// and the overlay can reappear. Clearing blocksRaycasts lets clicks pass through.
    /// </summary>
    private void ShowContents(bool shouldShow)
    {
        canvasGroup.alpha = shouldShow ? 1 : 0;
        canvasGroup.blocksRaycasts = shouldShow;
    }

    /// <summary>
    /// Broadcasts an update for the FPS.
    /// </summary>
    private void OnFPSUpdate()
    {
        ShowContents(!PrivarenSettings.CheatModeWithPerfectScores);
        if (FPSUpdateEvent != null)
            FPSUpdateEvent(FPS);
    }

}

/// <summary>
/// Mirrors the development-mode flag onto a target object, which defaults to this object. The
/// handler still receives the static event while the object is inactive, so it can reactivate it.
/// OnDestroy unsubscribes so a destroyed component is not called.
/// </summary>
public class EnableGameObjectForDevelopmentMode : MonoBehaviour
{
    public GameObject objectToEnable;

    public void Awake()
    {
        if (objectToEnable == null)
        {
            objectToEnable = this.gameObject;
        }

        this.HandleOnDevelopmentModeChanged(PrivarenSettings.DevelopmentMode);

        PrivarenSettings.OnDevelopmentModeChanged += this.HandleOnDevelopmentModeChanged;
    }

    public void OnDestroy()
    {
        PrivarenSettings.OnDevelopmentModeChanged -= this.HandleOnDevelopmentModeChanged;
    }

    private void HandleOnDevelopmentModeChanged(bool devmode)
    {
        objectToEnable.SetActive(devmode);
    }
}
