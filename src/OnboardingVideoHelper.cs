/*
 * Plays the current instrument's welcome video and invokes the callback once playback ends.
 */
using System;
using System.Collections.Generic;
using DspUtilities;

public static class OnboardingVideoHelper
{
	private static readonly Dictionary<Instrument, string> WelcomeVideos = new Dictionary<Instrument, string>
	{
		{
			Instrument.ElectricGuitar,
			"guitar-welcome-november2015"
		},
		{
			Instrument.Keyboard,
			"piano-welcome-v3"
		},
		{
			Instrument.BassGuitar,
			"01-bass-starting-bass-540p"
		},
		{
			Instrument.Ukulele,
			"uke-welcome-nov-2015"
		},
		{
			Instrument.SoloGuitar,
			"guitar-welcome-november2015"
		}
	};

	public static void PlayWelcomeVideo(Action callback)
	{
		// The flag is true for bass, electric guitar and ukulele, and only then do the paired
		// RHXOAGe calls run before and after the video.
		bool isBassOrGuitar = ProfileManager.CurrentInstrument == Instrument.BassGuitar || ProfileManager.CurrentInstrument == Instrument.ElectricGuitar || ProfileManager.CurrentInstrument == Instrument.Ukulele;
		if (isBassOrGuitar)
		{
			RHXOAGe.HNbeDFf();
		}
		// The indexer throws KeyNotFoundException for an instrument with no entry; solo guitar
		// reuses the electric guitar video.
		PrivarenMoviePlayer.PlayVideo(OnboardingVideoHelper.WelcomeVideos[ProfileManager.CurrentInstrument], delegate
		{
			if (isBassOrGuitar)
			{
				RHXOAGe.DXZTFBB();
			}
			callback();
		});
	}
}
