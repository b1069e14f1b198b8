/*
 * Shows the onboarding video for the current instrument. For singing, it fetches a JSON
 * description over HTTP and opens the voice onboarding page. Every other instrument opens an
 * interactive video whose asset name is looked up in a fixed table.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using Newtonsoft.Json;
using UnityEngine;

public static class OnboardingVideoManager {
	private const string VOICE_ONBOARDING_URL = "https://assets.example/InteractiveVideos/voiceOnboarding.json";
	private static readonly Dictionary<Instrument, string> ONBOARDING_ASSETS = new Dictionary<Instrument, string> {
		[Instrument.Guitar] = "guitar-welcome-november2015",
		[Instrument.Piano] = "piano-welcome-v3",
		[Instrument.Bass] = "01-bass-starting-bass-540p",
		[Instrument.Ukulele] = "uke-welcome-nov-2015"
	};

	public static void ShowOnboardingVideo(Action skipCallback) {
		if(ProfileManager.CurrentInstrument == Instrument.Singing) {
			ShowVoiceOnboardingVideo(skipCallback);
		} else {
			// Only four instruments have an entry, so any other non-singing instrument makes the
			// indexer throw KeyNotFoundException.
			InteractiveVideoMenuPage.ShowAsync(ONBOARDING_ASSETS[ProfileManager.CurrentInstrument], skipCallback);
		}
	}

	private static void ShowVoiceOnboardingVideo(Action skipCallback) {
		GenericLoadingScreen.Show("Voice Onboarding", string.Empty);
		new HTTPRequest(new Uri(VOICE_ONBOARDING_URL), (request, response) => {
			// If the request fails or the body is empty, the loading screen is hidden and
			// skipCallback, when set, lets onboarding go on.
			if(!HttpUtil.IsSuccessful(request) || response.Data == null || response.Data.Length == 0) {
				GenericLoadingScreen.Hide();
				if(skipCallback != null) {
					skipCallback();
				}

				return;
			}

			VoiceOnboardingVideoData videoData = JsonConvert.DeserializeObject<VoiceOnboardingVideoData>(response.DataAsText);
			VoiceOnboardingMenuPage.Show(videoData, LanleTor.EvaluatorProvider.GetInstance().GetWelEvaluator(), skipCallback);
			GenericLoadingScreen.Hide();
		}).Send();
	}
}
