using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// Maps app links to deep link paths.
/// </summary>
public static class DeepLinkRouter
{
    /// <summary>
    /// Emits true once the profile id is set and the syllabus manager has loaded, then completes.
    /// </summary>
    public static IObservable<bool> IsAppReady               { get; private set; }
    private static readonly Dictionary<Type, string> PathPatterns = new Dictionary<Type, string>();
    private static IDisposable readySubscription;
    /// <summary>
    /// The scene's container (handed on by the deep link receiver as the scene injects it): paths are made with it.
    /// </summary>
    public static DiContainer Container { private get; set; }

    static DeepLinkRouter()
    {
        // Turing and Custom are left out, so instrument and syllabus links naming them match no
        // pattern.
        var instruments = ((Instrument[])Enum.GetValues(typeof(Instrument))).Where(IsLinkableInstrument).Select(instrument => instrument.ApiString()).ToArray();
        // Joined as a regex alternation such as "a|b|c" and used inside the instrument and
        // syllabus patterns.
        var instrumentStr = string.Join("|", instruments);
        IsAppReady = Observable.FromCoroutine<bool>(WaitForAppReady);
        // Every pattern allows an optional leading slash, and its value segments must line up with
        // the constructor arguments that DeepLinkPath.Create passes.
        PathPatterns.Add(typeof(HomePath), "^\\/?home$");
        PathPatterns.Add(typeof(InstrumentPath), string.Format("^\\/?instrument(s?)\\/({0})$", instrumentStr));
        // For example, "syllabus/<instrument>/mission/<24 hex>/task/<24 hex>" yields three
        // constructor arguments.
        PathPatterns.Add(typeof(SyllabusPath), string.Format("^\\/?syllabus\\/({0})({1})?$", instrumentStr, @"\/mission(s?)\/[0-9a-fA-F]{24}(\/task(s?)\/[0-9a-fA-F]{24})?"));
        PathPatterns.Add(typeof(MissionPath), @"^\/?mission(s?)\/(current|[0-9a-fA-F]{24})(\/task(s?)\/[0-9a-fA-F]{24})?$");
        PathPatterns.Add(typeof(SongPath), @"^\/?song(s?)\b(\/(voiceDiscover|[0-9a-fA-F]{24}))?$");
        PathPatterns.Add(typeof(CollectionPath), @"^\/?collection(s?)(\/(user|my|history|favorites|discover|[0-9a-fA-F]{24}))?$");
        PathPatterns.Add(typeof(ChallengePath), @"^\/?challenge(s?)(\/(current|history|([0-9a-fA-F]{24}(\/song(s?)\/[0-9a-fA-F]{24})?)))?$");
        PathPatterns.Add(typeof(ProfilePath), @"^\/?profile(s?)(\/((following|followee(s?))|follower(s?)|activity|[0-9a-fA-F]{24}))?$");
        PathPatterns.Add(typeof(InvitePath), @"^\/?invite(s?)\/(teacher)$");
        PathPatterns.Add(typeof(EnrollmentPath), @"^\/?enrol(l?ment)?\/(teacher)$");
        PathPatterns.Add(typeof(SettingsPath), @"^\/?settings(\/(game|profile|notifications|support))?$");
        PathPatterns.Add(typeof(DailyLessonPath), "^\\/?daily([_-]?)lesson$");
        PathPatterns.Add(typeof(DailyGoalPath), "^\\/?daily([_-]?)goal");
        PathPatterns.Add(typeof(TunerPath), @"^\/?tuner$");
        PathPatterns.Add(typeof(ClassroomPath), @"^\/?(student(s?)|classroom)(\/[0-9a-fA-F]{24}(\/(syllabus|assignments))?)?$");
        PathPatterns.Add(typeof(TeachersPath), @"^\/?teacher(s?)(\/[0-9a-fA-F]{24})?$");
        PathPatterns.Add(typeof(AssignmentsPath), @"^\/?assignment(s?)(\/[0-9a-fA-F]{24})?$");
        PathPatterns.Add(typeof(SongCreatorPath), @"^\/?song([_-]?)(creator|editor)\/(upload)$");
        PathPatterns.Add(typeof(FailedPaymentPath), "^\\/?failed([_-]?)[pP]ayment(s)?$");
    }

    /// <summary>
    /// Forwards the Unity (system default) deep link data.
    /// </summary>
    public static void HandleDeepLink(DeepLink deepLink)
    {
        OpenLink(deepLink.RawPath, deepLink.Origin);
    }

    /// <summary>
    /// Open the view at the internal link.
    /// </summary>
    /// <param name="link">Uri containing scheme, authority, path, query and fragment (hash).</param>
    /// <param name="origin">From where the deep link came.</param>
    public static void OpenLink(string link, DeepLinkSource origin = DeepLinkSource.None)
    {
        // Reset query and clean it

        link = link.Trim().Replace("privaren://", string.Empty).Split('?')[0];
        // Nothing is routed when only whitespace, the scheme or a query was given.
        if (string.IsNullOrEmpty(link)) return;

        // Wait for the main menu to load, only then handle any deep link

        Disposable.SafeDispose(ref readySubscription);
        readySubscription = IsAppReady.Subscribe(ready =>
        {
            foreach (var pattern in PathPatterns)
            {
                // The first matching pattern wins, and a link that matches none is ignored.
                if (!Regex.IsMatch(link, pattern.Value)) continue;

                var path = DeepLinkPath.Create(pattern.Key, link, Container);

                path.Follow();
                // Should not break otherwise, we could call the handler more than once
                return;
            }
        });
    }

    private static IEnumerator WaitForAppReady(IObserver<bool> observer)
    {
        // This is checked every frame, and SyllabusManager may not exist yet, so it is
        // null-checked before Loaded.
        yield return new WaitUntil(() => !string.IsNullOrEmpty(ProfileManager.CurrentProfileId) 
                                         && SingletonBehaviour<SyllabusManager>.Instance != null && SingletonBehaviour<SyllabusManager>.Instance.Loaded);

        observer.OnNext(true);
        observer.OnCompleted();
    }

    /// <summary>
    /// Excludes Custom and Turing.
    /// </summary>
    private static bool IsLinkableInstrument(Instrument instrument)
    {
        return instrument != Instrument.Voice && instrument != Instrument.None;
    }
}
