/*
 * Turns a deep link path into a follower and runs it once the app is ready. The static constructor
 * builds one regex per follower type. FollowPath normalises the path and subscribes to IsAppReady,
 * and when that emits, the first matching route's type and the path go to Follower.Create. Only
 * the latest link waits: a new non-empty path disposes the previous subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UniRx;
using UnityEngine;

/// <summary>
/// Deep Link Router - matches deep link paths against the known routes and follows them once the app is ready
/// </summary>
public static class DeepLinkRouter
{
	/// <summary>
	/// Maps each follower type to an anchored pattern; most accept an optional leading slash, an
	/// optional plural s and 24-digit hex ids.
	/// </summary>
	private static readonly Dictionary<Type, string> Routes = new Dictionary<Type, string>();
	
	/// <summary>
	/// Subscription of the link currently waiting for the app to become ready.
	/// </summary>
	private static IDisposable subscription;

	static DeepLinkRouter()
	{
			var instruments = Enum.GetValues(typeof(Instrument)) as Instrument[];
			// Link instrument names are each enum value's API string, except Singing and Null,
			// joined into one regex alternation.
			var apiNames = instruments.Where(IsLinkableInstrument).Select(InstrumentEx.ApiString).ToArray();
			var instrumentPattern = string.Join("|", apiNames);

			IsAppReady = Observable.FromCoroutine<bool>(WaitForAppReady);

			Routes.Add(typeof(HomeFollower), "^\\/?home$");
			Routes.Add(typeof(InstrumentFollower), string.Format("^\\/?instrument(s?)\\/({0})$", instrumentPattern));
			Routes.Add(typeof(SyllabusFollower), string.Format("^\\/?syllabus\\/({0})({1})?$", instrumentPattern, "\\/mission(s?)\\/[0-9a-fA-F]{24}(\\/task(s?)\\/[0-9a-fA-F]{24})?"));
			Routes.Add(typeof(MissionFollower), "^\\/?mission(s?)\\/(current|[0-9a-fA-F]{24})(\\/task(s?)\\/[0-9a-fA-F]{24})?$");
			Routes.Add(typeof(SongFollower), "^\\/?song(s?)\\b(\\/(voiceDiscover|[0-9a-fA-F]{24}))?$");
			Routes.Add(typeof(CollectionFollower), "^\\/?collection(s?)(\\/(user|my|history|favorites|discover|[0-9a-fA-F]{24}))?$");
			Routes.Add(typeof(ChallengeFollower), "^\\/?challenge(s?)(\\/(current|history|([0-9a-fA-F]{24}(\\/song(s?)\\/[0-9a-fA-F]{24})?)))?$");
			Routes.Add(typeof(ProfileFollower), "^\\/?profile(s?)(\\/((following|followee(s?))|follower(s?)|activity|[0-9a-fA-F]{24}))?$");
			Routes.Add(typeof(InviteFollower), "^\\/?invite(s?)\\/(teacher)$");
			Routes.Add(typeof(EnrollmentFollower), "^\\/?enrol(l?ment)?\\/(teacher)$");
			Routes.Add(typeof(SettingsFollower), "^\\/?settings(\\/(game|profile|notifications|support))?$");
			Routes.Add(typeof(DailyLessonFollower), "^\\/?daily([_-]?)lesson$");
			Routes.Add(typeof(DailyGoalFollower), "^\\/?daily([_-]?)goal");
			Routes.Add(typeof(TunerFollower), "^\\/?tuner$");
			Routes.Add(typeof(StudentFollower), "^\\/?(student(s?)|classroom)(\\/[0-9a-fA-F]{24}(\\/(syllabus|assignments))?)?$");
			Routes.Add(typeof(TeacherFollower), "^\\/?teacher(s?)(\\/[0-9a-fA-F]{24})?$");
			Routes.Add(typeof(AssignmentFollower), "^\\/?assignment(s?)(\\/[0-9a-fA-F]{24})?$");
			Routes.Add(typeof(SongCreatorFollower), "^\\/?song([_-]?)(creator|editor)\\/(upload)$");
			Routes.Add(typeof(FailedPaymentFollower), "^\\/?failed([_-]?)[pP]ayment(s)?$");
		}

		public static UniRx.IObservable<bool> IsAppReady { get; private set; }

		public static void FollowDeepLink(DeepLink deepLink)
		{
			FollowPath(deepLink.RawPath, deepLink.Origin);
		}

		public static void FollowPath(string rawPath, DeepLinkOrigin origin = DeepLinkOrigin.None)
		{
			// Trims, strips the scheme prefix and drops everything from the first '?', so a home
			// link with a query string leaves just 'home'.
			var path = rawPath.Trim().Replace("privaren://", string.Empty).Split(new[] { '?' }, 2)[0];

			if (string.IsNullOrEmpty(path))
			{
				// An empty path returns before the old subscription is disposed, so an earlier
				// waiting link still goes ahead.
				return;
			}

			Disposable.SafeDispose(ref subscription);
			subscription = IsAppReady.Subscribe(ready =>
			{
				// Find the routes which match the deep link and follow the first one
				foreach (var route in Routes.Where(entry => Regex.IsMatch(path, entry.Value)))
				{
					// Create the follower, passing the path's parameters to its constructor
					Follower.Create(route.Key, path).Follow();
					break;
				}
			});
		}

		// Waits until a profile is selected and the syllabus has loaded
		private static IEnumerator WaitForAppReady(UniRx.IObserver<bool> observer)
		{
			// Unity checks this each frame; it needs a non-empty current profile id, an existing
			// SyllabusManager and its Loaded flag.
			var appReady = new WaitUntil(() => !string.IsNullOrEmpty(ProfileManager.CurrentProfileId) && SyllabusManager.Instance != null && SyllabusManager.Instance.Loaded);
			
			yield return appReady;
			// Emits a single true and completes, so each subscriber's callback runs at most once.
			observer.OnNext(true);
			observer.OnCompleted();
		}
		
		private static bool IsLinkableInstrument(Instrument instrument) {
			return instrument != Instrument.Singing && instrument != Instrument.Null;
		}
	}
