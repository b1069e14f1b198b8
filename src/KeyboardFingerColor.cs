/*
 * Supplies the colors the gameplay views use for fingered notes, chord blocks, pitch classes and
 * hit or miss results, with one full palette per color-blindness mode. A static dictionary holds a
 * ColorSetting for each mode; CacheCurrentColorBlindnessMode copies the chosen palette into the
 * shared setting field, and the accessors below read only that field. The cache call therefore has
 * to run before any lookup, and again after the mode or instrument changes. Before it runs,
 * setting is a default struct whose arrays are null, so the finger and chord lookups would throw.
 */
using System.Collections.Generic;
using Drasaren.WelEvaluator;
using UnityEngine;

public static class KeyboardFingerColor
{
	/// <summary>
	/// One complete palette. Assigning this struct copies the Color fields, but the three arrays
	/// stay references to the same arrays held in the dictionary, so writing into them would change
	/// the stored palette too.
	/// </summary>
	private struct ColorSetting
	{
		public Color SuccessfullChordOrNoteColor;   
		public Color SuccessfullVoiceMiniMarkerColor;   
		public Color FailedChordOrNoteColor;
		public Color TimingEvaluatedChordBlockColor;
		public Color TimingEvaluatedColorForMiniMarker;
		public Color XChordBlockColor;
		public Color OChordBlockColor;
		public Color VoiceNoteColor;

		/// <summary>
		/// Five entries each, indexed directly by the fingering value after the clamping done in
		/// the lookups below.
		/// </summary>
		public Color[] PluckedStringInstrumentNoteColorsByFinger;
		public Color[] PianoNoteColorsByFinger;
		/// <summary>
		/// Twelve entries indexed by pitch class 0 to 11. In the three color-blind palettes the
		/// last six entries repeat the first six, so pitch classes six apart, such as 0 and 6,
		/// share a color.
		/// </summary>
		public Color[] PitchClassColors;
	}

	/// <summary>
	/// The palette in use. Only CacheCurrentColorBlindnessMode writes it; every accessor reads from
	/// here instead of looking up the current mode per call.
	/// </summary>
	private static ColorSetting setting;

	/// <summary>
	/// Each mode's palette sets all eleven fields. The X and O block colors and the voice mini
	/// marker color have the same values in every mode.
	/// </summary>
	private static readonly Dictionary<PrivarenSettings.ColorBlindness, ColorSetting> colorBlindnessSettings = new Dictionary<PrivarenSettings.ColorBlindness, ColorSetting>
	{
		{ PrivarenSettings.ColorBlindness.Off, new ColorSetting
				{
					SuccessfullChordOrNoteColor = new Color32(0x84, 0xC8, 0x22, 0xFF), // green
					SuccessfullVoiceMiniMarkerColor = new Color32(0x54, 0x59, 0x61, 0x7f),
					FailedChordOrNoteColor = new Color32(0xF2, 0x3A, 0x12, 0xFF), // red
					TimingEvaluatedChordBlockColor = new Color32(0x84, 0xC8, 0x22, 128), // green with 50% transparency
					TimingEvaluatedColorForMiniMarker = new Color32(66, 100, 17, 255),
					XChordBlockColor = new Color32(255, 121, 0, 255),
					OChordBlockColor = new Color32(0x47, 0xD8, 0xEC, 255),
					VoiceNoteColor = new Color32(0xf7, 0xa9, 0x06, 0xff), // yellow
					PluckedStringInstrumentNoteColorsByFinger = new Color[]
					{
						new Color32(0x8E, 0x8E, 0x8E, 255), // gray is 1
						new Color32(0xF7, 0xA9, 0x06, 0xff), // yellow is 2
						new Color32(0xc8, 0x20, 0xff, 0xff), // magenta is 3
						new Color32(0x00, 0xAF, 0xFE, 0xff), // cyano is 4
						new Color32(0xF6, 0x6E, 0x50, 0xff), // salmon is 5
					},
					PianoNoteColorsByFinger = new Color[]
					{
						new Color32(0x58, 0xAF, 0x32, 0xFF), // green is 1
						new Color32(0xF7, 0xA9, 0x06, 0xff), // yellow is 2
						new Color32(0xc8, 0x20, 0xff, 0xff), // magenta is 3
						new Color32(0x00, 0xAF, 0xFE, 0xff), // cyano is 4
						new Color32(0xF6, 0x6E, 0x50, 0xff), // salmon is 5
					},
					PitchClassColors = new Color[]
					{
						// it's easier for us to define positive color keys starting from C ... because those colors aligns with `NotePitchClass` as `NotePitchClass.C = 0`
						new Color32(0x03, 0xaf, 0xf2, 0xff), // C
						new Color32(0x00, 0x92, 0xD3, 0xff), // C#
						new Color32(0x02, 0x85, 0xc6, 0xff), // D

						new Color32(0xff, 0xb0, 0x00, 0xff), // D#
						new Color32(0xff, 0x9d, 0x00, 0xff), // E
						new Color32(0xea, 0x8b, 0x00, 0xff), // F

						new Color32(0xff, 0x66, 0x66, 0xff), // F#
						new Color32(0xed, 0x64, 0x64, 0xff), // G
						new Color32(0xd1, 0x5a, 0x5a, 0xff), // G#

						new Color32(0xc0, 0x00, 0xff, 0xfF), // A
						new Color32(0xa0, 0x21, 0xd6, 0xfF), // A#
						new Color32(0x85, 0x27, 0xb7, 0xfF), // B
					},
				}
		},
		{
			PrivarenSettings.ColorBlindness.Protanopia, new ColorSetting
			{
				SuccessfullChordOrNoteColor = new Color32(247, 227, 54, 255),
				SuccessfullVoiceMiniMarkerColor = new Color32(84, 89, 97, 127),
				FailedChordOrNoteColor = new Color32(78, 72, 38, 255),
				TimingEvaluatedChordBlockColor = new Color32(247, 227, 54, 128),
				TimingEvaluatedColorForMiniMarker = new Color32(123, 113, 27, 255),
				XChordBlockColor = new Color32(255, 121, 0, 255),
				OChordBlockColor = new Color32(0x47, 0xD8, 0xEC, 255),
				VoiceNoteColor = new Color32(53, 53, 175, 255),
				PluckedStringInstrumentNoteColorsByFinger = new Color[]
				{
					new Color32(161, 160, 156, 255),
					new Color32(186, 171, 40, 255),
					new Color32(62, 96, 175, 255),
					new Color32(140, 167, 252, 255),
					new Color32(176, 171, 136, 255),
				},
				PianoNoteColorsByFinger = new Color[]
				{
					new Color32(53, 53, 175, 255),
					new Color32(186, 171, 40, 255),
					new Color32(62, 96, 175, 255),
					new Color32(140, 167, 252, 255),
					new Color32(176, 171, 136, 255),
				},

				PitchClassColors = new Color[]
				{
					new Color32(53, 53, 175, 255),
					new Color32(186, 171, 40, 255),
					new Color32(62, 96, 175, 255),
					new Color32(140, 167, 252, 255),
					new Color32(176, 171, 136, 255),
					new Color32(169, 170, 92, 255),

					new Color32(53, 53, 175, 255),
					new Color32(186, 171, 40, 255),
					new Color32(62, 96, 175, 255),
					new Color32(140, 167, 252, 255),
					new Color32(176, 171, 136, 255),
					new Color32(169, 170, 92, 255),
				},
			}
		},
		{
			PrivarenSettings.ColorBlindness.Deuteranopia, new ColorSetting()
			{
				SuccessfullChordOrNoteColor = new Color32(235, 218, 63, 255),
				SuccessfullVoiceMiniMarkerColor = new Color32(84, 89, 97, 127),
				FailedChordOrNoteColor = new Color32(116, 106, 25, 255),
				TimingEvaluatedChordBlockColor = new Color32(235, 218, 63, 128),
				TimingEvaluatedColorForMiniMarker = new Color32(117, 109, 31, 255),
				XChordBlockColor = new Color32(255, 121, 0, 255),
				OChordBlockColor = new Color32(0x47, 0xD8, 0xEC, 255),
				VoiceNoteColor = new Color32(175, 167, 97, 255),
				PluckedStringInstrumentNoteColorsByFinger = new Color[]
				{
					new Color32(168, 165, 155, 255),
					new Color32(198, 181, 41, 255),
					new Color32(49, 121, 248, 255),
					new Color32(151, 174, 252, 255),
					new Color32(71, 71, 178, 255),
				},
				PianoNoteColorsByFinger = new Color[]
				{
					new Color32(175, 167, 97, 255),
					new Color32(198, 181, 41, 255),
					new Color32(49, 121, 248, 255),
					new Color32(151, 174, 252, 255),
					new Color32(71, 71, 178, 255),
				},
				PitchClassColors = new Color[]
				{
					new Color32(175, 167, 97, 255),
					new Color32(198, 181, 41, 255),
					new Color32(49, 121, 248, 255),
					new Color32(151, 174, 252, 255),
					new Color32(71, 71, 178, 255),
					new Color32(91, 90, 131, 255),

					new Color32(175, 167, 97, 255),
					new Color32(198, 181, 41, 255),
					new Color32(49, 121, 248, 255),
					new Color32(151, 174, 252, 255),
					new Color32(71, 71, 178, 255),
					new Color32(91, 90, 131, 255),
				}
			}
		},
		{
			PrivarenSettings.ColorBlindness.Tritanopia, new ColorSetting()
			{
				SuccessfullChordOrNoteColor = new Color32(254, 212, 228, 255),
				SuccessfullVoiceMiniMarkerColor = new Color32(84, 89, 97, 127),
				FailedChordOrNoteColor = new Color32(174, 0, 55, 255),
				TimingEvaluatedChordBlockColor = new Color32(254, 212, 228, 128),
				TimingEvaluatedColorForMiniMarker = new Color32(127, 106, 114, 255),
				XChordBlockColor = new Color32(255, 121, 0, 255),
				OChordBlockColor = new Color32(0x47, 0xD8, 0xEC, 255),
				VoiceNoteColor = new Color32(0, 202, 254, 255),
				PluckedStringInstrumentNoteColorsByFinger = new Color[]
				{
					new Color32(160, 154, 167, 255),
					new Color32(215, 149, 159, 255),
					new Color32(0, 117, 126, 255),
					new Color32(255, 109, 137, 255),
					new Color32(86, 64, 69, 255),
				},
				PianoNoteColorsByFinger = new Color[]
				{
					new Color32(0, 202, 254, 255),
					new Color32(215, 149, 159, 255),
					new Color32(0, 117, 126, 255),
					new Color32(255, 109, 137, 255),
					new Color32(86, 64, 69, 255),
				},
				PitchClassColors = new Color[]
				{
					new Color32(0, 202, 254, 255),
					new Color32(215, 149, 159, 255),
					new Color32(0, 117, 126, 255),
					new Color32(255, 109, 137, 255),
					new Color32(86, 64, 69, 255),
					new Color32(38, 162, 204, 255),

					new Color32(0, 202, 254, 255),
					new Color32(215, 149, 159, 255),
					new Color32(0, 117, 126, 255),
					new Color32(255, 109, 137, 255),
					new Color32(86, 64, 69, 255),
					new Color32(38, 162, 204, 255),
				}
			}
		},
	};

	/// <summary>
	/// Picks the palette for the saved mode. Two cases fall back to Off: a mode with no dictionary
	/// entry, and the Voice instrument, which uses Off whatever mode is set. A failed TryGetValue
	/// leaves setting at its default value with null arrays, so the second lookup is what restores
	/// a usable palette.
	/// </summary>
	public static void CacheCurrentColorBlindnessMode()
	{
		if (!colorBlindnessSettings.TryGetValue(PrivarenSettings.ColorBlindnessMode, out setting)
		    || ProfileManager.CurrentInstrument == Instrument.Voice)
		{
			// default to Off setting
			colorBlindnessSettings.TryGetValue(PrivarenSettings.ColorBlindness.Off, out setting);
		}
	}

	/// <summary>
	/// Clamps the fingering into the five-entry array. For example, -1 yields index 0 and 7 yields
	/// index 4, so out-of-range fingerings take the first or last color instead of throwing.
	/// </summary>
	public static Color FingeredPluckedStringNoteColor(sbyte fingering)
	{
		return setting.PluckedStringInstrumentNoteColorsByFinger[ Mathf.Clamp(fingering, 0, setting.PluckedStringInstrumentNoteColorsByFinger.Length - 1) ];
	}

	/// <summary>
	/// Same clamping as the plucked-string lookup, against the piano array.
	/// </summary>
	public static Color FingeredPianoNoteColor(sbyte fingering)
	{
		return setting.PianoNoteColorsByFinger[ Mathf.Clamp(fingering, 0, setting.PianoNoteColorsByFinger.Length - 1) ];
	}

	public static Color XChordColor()
	{
		return setting.XChordBlockColor;
	}

	public static Color OChordColor()
	{
		return setting.OChordBlockColor;
	}

	/// <summary> Return <see cref="Color"/> for this <paramref name="chordName"/> (e.g. "A", "B#", "Cb"). "X" and "O" get their own block colors.
	/// It always returns a non-null color. </summary>
	public static Color ChordColor(string chordName)
	{
		// X and O are matched as exact strings before any pitch lookup, so they never reach the
		// pitch-class table.
		if (chordName == "X")
			return XChordColor();
		if (chordName == "O")
			return OChordColor();

		// A name the chord library can't resolve comes back as -1. It is mapped to pitch class 0
		// below, so unknown names take the first pitch-class color instead of failing.
		int pitchClass = ChordLibrary.GetPitchClassForChordName(chordName);

		if (pitchClass == -1)
			pitchClass = 0;

		return setting.PitchClassColors[Mathf.Clamp(pitchClass, 0, setting.PitchClassColors.Length-1)]; // clamp safety in case the array is shorter than expected
	}

	public static Color? ChordBlockColorForTimingOnly(EventTiming timingResult)
	{
		return setting.TimingEvaluatedChordBlockColor;
	}

	public static Color MiniMarkerColorForTimingOnly()
	{
		return setting.TimingEvaluatedColorForMiniMarker;
	}


	/// <summary>
	/// Chooses by the Success flag alone: true gives the success color and false the failed color.
	/// The result is never null here even though the return type allows null.
	/// </summary>
	public static Color? ChordBlockColor(EventSuccessAndTiming timingResult)
	{
		return timingResult.Success ? SuccessfullChordColor() : FailedChordColor();
	}

	public static Color SuccessfullChordColor()
	{
		return setting.SuccessfullChordOrNoteColor;
	}

	public static Color FailedChordColor()
	{
		return setting.FailedChordOrNoteColor;
	}

	public static Color VoiceNoteColor()
	{
		return setting.VoiceNoteColor;
	}

	public static Color VoiceSuccessfullMiniMarkerColor()
	{
		return setting.SuccessfullVoiceMiniMarkerColor;
	}

	/// <summary>
	/// White in every mode. It doesn't read the cached palette, so it works even before the cache
	/// call.
	/// </summary>
	public static Color MarkerSubstituteColor()
	{
		return Color.white;
	}
}
