/*
 * Wraps the Leanplum SDK. It picks keys by backend, starts the SDK once, builds remote variables
 * with local defaults, and forwards events, states and user attributes, logging instead of
 * throwing on tracking failures. The static constructor installs the native SDK and the change
 * handler before any member runs, so Start, the variable factories and the tracking calls all
 * share that setup. The state and attribute calls only force a content refresh once the start
 * callback has set Started.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using LeanplumSDK;

public static class LeanplumHelper {
    const string DEVELOPMENT_KEY = "<LEANPLUM_DEVELOPMENT_APP_ID>";
    const string PRODUCTION_KEY = "<LEANPLUM_PRODUCTION_APP_ID>";

    const string LP_DEV_KEY = "<LEANPLUM_DEVELOPMENT_ACCESS_KEY>";
    const string LP_PROD_KEY = "<LEANPLUM_PRODUCTION_ACCESS_KEY>";

    static string _appToken;
    static string _lpToken;

    static string _lastScreenName;

    public static bool Started { get; private set; }

    public static event Action VariablesChanged;

    /// <summary>
    /// Runs on first use of any member, so the native SDK is chosen before LeanplumVariables
    /// creates its variables through the factories below.
    /// </summary>
    static LeanplumHelper() {
        LeanplumFactory.SDK = new LeanplumNative();
        Leanplum.VariablesChanged += OnLeanplumVariablesChanged;
    }

    public static void Start() {
        // Started becomes true only when the start callback runs, so this guard returns early only
        // for calls made after that callback.
        if (Started) {
            return;
        }

        // Triggers LeanplumVariables' static constructor, which creates the variable groups it
        // touches, so those variables exist before Leanplum.Start is called.
        LeanplumVariables.Initialize();
        Utils.Utils = new UnityLeanplumUtils();
        Version appVersion = ApplicationVersion.GetVersion();

        if (appVersion != null) {
            Leanplum.SetAppVersion(appVersion.ToString());
        }

        SetKeys();
        Leanplum.SetAppIdForProductionMode(_appToken, _lpToken);
		Leanplum.SetGooglePublicKeyAndroid ("<GOOGLE_SENDER_ID>");
        Leanplum.SetDeviceId (SystemInfo.deviceUniqueIdentifier);
        Leanplum.Start(OnLeanplumStarted);
    }

    /// <summary>
    /// Chooses the production pair when ServerBackend reports the production API and the
    /// development pair otherwise; Start reads both fields right after.
    /// </summary>
    static void SetKeys() {
        if (ServerBackend.IsUsingProductionApi) {
            _appToken = PRODUCTION_KEY;
            _lpToken = LP_PROD_KEY;

        } else {
            _appToken = DEVELOPMENT_KEY;
            _lpToken = LP_DEV_KEY;
        }
    }

    static void OnLeanplumStarted(bool success) {
        // Set even when success is false, so Started means the start attempt finished, not that it
        // worked.
        Started = true;

        if (!success) {
            Debug.LogError("Failed to start Leanplum");
        }
    }

    public static string[] GetVariants() {
        try {
            var variants = Leanplum.GetVariants();

            // Each variant is cast to a dictionary and its "id" value is turned into a string; two
            // variants with ids 7 and 9 give {"7", "9"}. A failed cast, a missing key or a null id
            // throws, and the catch then returns an empty array.
            return variants.Select(d => (Dictionary<string, object>)d).Select(d => d["id"]).Select(i => i.ToString()).ToArray();
        }
        catch(Exception e) {
            Debug.LogError("Failed to get variants: " + e.Message);
            return new string[0];
        }
    }

    /// <summary>
    /// Each factory reads the value through Vars with the given name and default and wraps it in a
    /// Variable of the same type.
    /// </summary>
    public static Variable<bool> VariableBool(string name, bool defaultValue) {
        return new Variable<bool>(Vars.getBool(name, defaultValue));
    }

    public static Variable<string> VariableString(string name, string defaultValue) {
        return new Variable<string>(Vars.getString(name, defaultValue));
    }

    public static Variable<int> VariableInt(string name, int defaultValue) {
        return new Variable<int>(Vars.getInt(name, defaultValue));
    }

    public static Variable<float> VariableFloat(string name, float defaultValue) {
        return new Variable<float>(Vars.getFloat(name, defaultValue));
    }

    public static Variable<Dictionary<string, object>> VariableDict(string name, Dictionary<string, object> defaultValue) {
        return new Variable<Dictionary<string, object>>(Vars.getDictionary(name, defaultValue));
    }

    public static Variable<Dictionary<string, string>> VariableDictString(string name, Dictionary<string, string> defaultValue) {
        return new Variable<Dictionary<string, string>>(Vars.getStringDictionary(name, defaultValue));
    }

    public static Variable<List<string>> VariableList(string name, List<string> defaultValue) {
        return new Variable<List<string>>(Vars.getStringList(name, defaultValue));
    }

    public static Variable<List<object>> VariableListObj(string name, List<object> defaultValue) {
        return new Variable<List<object>>(Vars.getList(name, defaultValue));
    }

    public static void TrackEvent(String eventName, Dictionary<string, object> eventParams) {
        try {
            Leanplum.Track(eventName, eventParams);            
        } catch(Exception e) {
            Debug.LogError("Failed to sent event: " + e.Message);
        }
    }

    public static void TrackEvent(string eventName, double eventValue, string info, IDictionary<string, object> parameters) {
        try {
            Leanplum.Track(eventName, eventValue, info, parameters);
        } catch(Exception e) {
            Debug.LogError("Failed to sent event: " + e.Message);
        }
    }

    public static void TrackPurchase(double eventValue, IDictionary<string, object> parameters) {
        try {
            Leanplum.Track("Purchase", eventValue, string.Empty, parameters);
        } catch(Exception e) {
            Debug.LogError("Failed to sent event: " + e.Message);
        }
    }

    /// <summary>
    /// The content refresh is skipped until the start callback has run; the state name is stored in
    /// _lastScreenName either way.
    /// </summary>
    public static void AdvanceState(string state, IDictionary<string, object> defaultParams = null) {
        Leanplum.AdvanceTo(state, defaultParams);

        if (Started) {
            Leanplum.ForceContentUpdate();
        }

        _lastScreenName = state;
    }

    /// <summary>
    /// A call with only a name binds to this overload rather than the one above, so it neither
    /// forces a content refresh nor records the state name.
    /// </summary>
    public static void AdvanceState(string stateName) {
        Leanplum.AdvanceTo(stateName);
    }

    public static void SetUserAttributes(IDictionary<string, object> attributes) {
        Leanplum.SetUserAttributes(attributes);

        if (Started) {
            Leanplum.ForceContentUpdate();
        }        
    }

    public static void ForceVariableUpdate() {
        Leanplum.ForceVariableUpdate();
    }

    /// <summary>
    /// Attached to Leanplum.VariablesChanged in the static constructor; the null check makes it a
    /// no-op when nobody has subscribed.
    /// </summary>
    public static void OnLeanplumVariablesChanged() {
        if (VariablesChanged != null) {
            VariablesChanged();
        }
    }
}
