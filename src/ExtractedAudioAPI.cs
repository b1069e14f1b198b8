/*
 * Requests extracted audio data for a video id from the configured API and returns the decoded
 * JSON response as an observable.
 */
using System;
using RSG;
using Privaren.Networking;
using UnityEngine;
using UniRx;

public static class ExtractedAudioAPI {
	public static UniRx.IObservable<ObjectResponse<RfXaSSB>> GetYoutubeAudioData(string videoId) {
		UrlBuilder builder = new UrlBuilder(PrivarenSettings.ApiAddress, "/extracted_audio_data/youtube/" + videoId);
		return HTTP.RequestJson<RfXaSSB>(builder);
	}
}
