/*
 * Fetches the ad definitions JSON for an instrument, first remotely and then from bundled
 * resources if the download fails, and parses it into a fresh AdDefinitions that goes to the
 * callback given at construction. Each load starts a new AdDefinitions in _definitions, which
 * parsing and validation fill before passing it on. A remote success goes straight to parsing. A
 * remote failure falls back to local loading, which tries the experiment-specific resource before
 * the default one. The callback runs after validation, or with the empty definitions when neither
 * local resource exists.
 */
using BestHTTP;
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

public class AdDefinitionsLoader
{
    private System.Action<AdDefinitions> _onDefsLoaded;

    private AdDefinitions _definitions;

    public AdDefinitionsLoader(System.Action<AdDefinitions> onDefsLoaded)
    {
        _onDefsLoaded = onDefsLoaded;
    }

    public void LoadAdDefinitions(Instrument instrument)
    {
        // A new object is created for each load, so fields filled by an earlier load are not
        // carried into this one.
        _definitions = new AdDefinitions();
        string filename = AdDefinitionsPaths.GetRemoteAdsPath(instrument);
        string defaultFilename = AdDefinitionsPaths.GetRemoteDefaultAdsPath(instrument);
        OverrideCacheControlFetchBeforeFetchCondition download = new OverrideCacheControlFetchBeforeFetchCondition(filename, defaultFilename, HTTPMethods.Get, ApiAddresses.CloudFrontBaseUrl);
        download.Execute(delegate(ApiResponse request)
        {
            OnDownloadFinished(request, instrument);
        });
    }

    private void OnDownloadFinished(ApiResponse request, Instrument instrument)
    {
        if (request.IsSuccess)
        {
            ParseDefinitions(request.StringResponse);
            return;
        }
        // On a failed download the error is logged and loading falls back to the Resources copies
        // for the same instrument.
        Debug.LogError("Could not download ads JSON file " + request.ApiRequest + " : " + request);
        LoadLocalAdDefinitions(instrument);
    }

    public void LoadLocalAdDefinitions(Instrument instrument)
    {
        _definitions = new AdDefinitions();
        string resourcePath = AdDefinitionsPaths.GetLocalAdsPath(instrument);
        string defaultResourcePath = AdDefinitionsPaths.GetLocalDefaultAdsPath(instrument);
        // The default resource is tried only when the experiment-specific one is missing.
        // TryLoadFromResource returns true whenever the asset exists, even if parsing then only
        // logs a warning.
        if (!TryLoadFromResource(resourcePath) && !TryLoadFromResource(defaultResourcePath))
        {
            Debug.LogError("Could not load ads from local file: " + defaultResourcePath);
            // Even when nothing was loaded, the callback still runs with the empty AdDefinitions
            // created above.
            if (_onDefsLoaded != null)
            {
                _onDefsLoaded(_definitions);
            }
        }
    }

    private bool TryLoadFromResource(string resourcePath)
    {
        // Resources.Load takes a path without a file extension, which matches GetResourcePath
        // leaving off ".json".
        TextAsset textAsset = Resources.Load(resourcePath) as TextAsset;
        if (textAsset != null)
        {
            ParseDefinitions(textAsset.text);
        }
        return textAsset != null;
    }

    private void ParseDefinitions(string json)
    {
        object parsedJson = Json.Deserialize(json);
        if (parsedJson == null)
        {
            Debug.LogWarning("Could not parse ad contents json");
            return;
        }
        Dictionary<string, object> definitionsDictionary = parsedJson as Dictionary<string, object>;
        if (definitionsDictionary == null)
        {
            Debug.LogWarning("Could not parse ad dictionary");
            return;
        }
        // Expected shape: a top-level object with "adDefinitions" (handed to AdContent), "adSets"
        // (name to array of ad ids) and "lessons" (array for AdLesson.ParseLessons).
        // "adDefinitions" is read with the indexer, so a missing key throws KeyNotFoundException
        // instead of falling back.
        _definitions.Ads = AdContent.CreateAllAdContentsFromDictionary(definitionsDictionary["adDefinitions"] as Dictionary<string, object>);
        Dictionary<string, object> adSetsDictionary = definitionsDictionary.Get("adSets", fallbackValue: default(Dictionary<string, object>));
        _definitions.AdSets = new Dictionary<string, List<string>>();
        foreach (string key in adSetsDictionary.Keys)
        {
            List<object> adSetSpec = adSetsDictionary[key].Get(fallbackValue: default(List<object>));
            List<string> adIds = adSetSpec.ConvertListItemTypesTo<string>();
            _definitions.AdSets.Add(key, adIds);
        }
        List<object> lessonSpecs = definitionsDictionary.Get("lessons", fallbackValue: default(List<object>));
        _definitions.Lessons = AdLesson.ParseLessons(lessonSpecs);
        // Validation also delivers the result, so on this path the callback fires only after all
        // three sections have been read.
        ValidateDefinitions();
    }

    private void ValidateDefinitions()
    {
        // Problems are only logged: an empty set, an id with no matching ad, or an ad whose
        // content check fails. The definitions are delivered either way.
        foreach (string key in _definitions.AdSets.Keys)
        {
            List<string> adIds = _definitions.AdSets[key];
            if (adIds.Count == 0)
            {
                Debug.LogError("AdSet " + key + " contains no ads");
            }
            for (int i = 0; i < adIds.Count; i++)
            {
                AdContent ad = AdLessonsManager.FindAd(adIds[i], _definitions.Ads);
                if (ad == null)
                {
                    Debug.LogError("AdSet " + key + " refers to ad " + adIds[i] + " but it is not defined");
                }
                else if (!ad.CheckIfLoadable())
                {
                    Debug.LogError("AdSet " + key + " ad " + adIds[i] + " is missing defined content.");
                }
            }
        }
        if (_onDefsLoaded != null)
        {
            _onDefsLoaded(_definitions);
        }
    }
}
