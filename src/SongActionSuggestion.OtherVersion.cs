/*
 * Describes one suggested action: a type, a display label, an optional voiceover clip and optional
 * extras. Shared static instances cover the common cases, and Customize makes copies with a
 * different clip or extras. Equality compares only Type and Label, so a customized copy still
 * equals the instance it came from. Both the voiceover lookup and the suggesters' comparisons rely
 * on this.
 */
using UnityEngine;
using static SoundClips;

public class SongActionSuggestion
{
	/// <summary>
	/// Extra payload carried by a suggestion; the end-of-song suggester fills it with the mission
	/// to open for a skill test.
	/// </summary>
	public struct SuggestionExtras
	{
		public DBWBAAA SkillTestMission;

		public SuggestionExtras(DBWBAAA skillTestMission)
		{
			SkillTestMission = skillTestMission;
		}
	}

	public static readonly SongActionSuggestion None = new SongActionSuggestion(SongActionType.None);

	public static readonly SongActionSuggestion Continue = new SongActionSuggestion(SongActionType.Continue);

	public static readonly SongActionSuggestion Play = new SongActionSuggestion(SongActionType.Play);

	public static readonly SongActionSuggestion Practice = new SongActionSuggestion(SongActionType.Practice);

	public static readonly SongActionSuggestion Master = new SongActionSuggestion(SongActionType.Master, "Learn by heart");

	public static readonly SongActionSuggestion Troubleshoot = new SongActionSuggestion(SongActionType.Troubleshoot);

	public static readonly SongActionSuggestion TakeSkillTest = new SongActionSuggestion(SongActionType.TakeSkillTest, "Take a skill test");

	public static readonly SongActionSuggestion Record = new SongActionSuggestion(SongActionType.Record, "Record");

	public static readonly SongActionSuggestion StopRecording = new SongActionSuggestion(SongActionType.StopRecording, "Stop recording");

	public static readonly SongActionSuggestion Skip = new SongActionSuggestion(SongActionType.Skip, "Skip");

	/// <summary>
	/// PlayAgain and Perfect share Type Play with the plain Play instance but differ by label, so
	/// == tells them apart.
	/// </summary>
	public static readonly SongActionSuggestion PlayAgain = new SongActionSuggestion(SongActionType.Play, "Play again");

	public static readonly SongActionSuggestion Perfect = new SongActionSuggestion(SongActionType.Play, "Perfect it");

	public static readonly SongActionSuggestion PlayNextPart = new SongActionSuggestion(SongActionType.Continue, "Next part");

	public static readonly SongActionSuggestion ContinuePersonalizedLesson = new SongActionSuggestion(SongActionType.Continue, "Continue lesson");

	public static readonly SongActionSuggestion FinishMission = new SongActionSuggestion(SongActionType.Continue, "Finish mission");

	public static readonly SongActionSuggestion RecordAgain = new SongActionSuggestion(SongActionType.Record, "Record again");

	private static readonly ClipId[] RetryVoiceoverClips = new ClipId[]
	{
		ClipId.SES_DoBetter,
		ClipId.SES_TryAgain,
	};

	/// <summary>
	/// Set only through the constructor; when present it replaces the type-based clip choice.
	/// </summary>
	private ClipId? voiceoverClipOverride;

	public SongActionType Type
	{
		get;
		private set;
	}

	public string Label
	{
		get;
		private set;
	}

	public SuggestionExtras? Extras
	{
		get;
		private set;
	}

	public ClipId? VoiceoverClipId
	{
		// The override wins; otherwise the clip follows Type, with Play split by label. PlayAgain
		// picks one of the two retry clips at random on every read, since the int Range excludes
		// its upper bound and gives index 0 or 1, so two reads can differ. Plain Play has no clip.
		get
		{
			if (voiceoverClipOverride.HasValue)
			{
				return voiceoverClipOverride.Value;
			}
			switch (Type)
			{
				case SongActionType.Play:
					if (this == PlayAgain)
					{
						return RetryVoiceoverClips[Random.Range(0, RetryVoiceoverClips.Length)];
					}
					if (this == Perfect)
					{
						return ClipId.SES_AlmostPerfect;
					}
					return null;
				case SongActionType.Practice:
					return ClipId.SES_PlayParticeMode;
				case SongActionType.Master:
					return ClipId.SES_LearnByHeart;
				case SongActionType.TakeSkillTest:
					return ClipId.SES_TooEasy;
				case SongActionType.Continue:
					return ClipId.SES_WellDone;
				case SongActionType.Troubleshoot:
					return ClipId.SES_NoMic;
				default:
					return null;
			}
		}
	}

	/// <summary>
	/// Uses the enum name as the label, e.g. Practice gets the label "Practice".
	/// </summary>
	public SongActionSuggestion(SongActionType type)
		: this(type, type.ToString())
	{
	}

	public SongActionSuggestion(SongActionType type, string label, ClipId? voiceoverClipId = null, SuggestionExtras? extras = null)
	{
		Type = type;
		Label = label;
		voiceoverClipOverride = voiceoverClipId;
		Extras = extras;
	}

	/// <summary>
	/// Keeps Type and Label but takes the given clip and extras in place of the source's, so any
	/// extras on the source are dropped; the result still compares equal to the source.
	/// </summary>
	public static SongActionSuggestion Customize(SongActionSuggestion suggestion, ClipId? voiceoverClipId = null, SuggestionExtras? extras = null)
	{
		return new SongActionSuggestion(suggestion.Type, suggestion.Label, voiceoverClipId, extras);
	}

	public override bool Equals(object obj)
	{
		SongActionSuggestion other = obj as SongActionSuggestion;
		if (other == null)
		{
			return false;
		}
		return other.Type == Type && other.Label == Label;
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	/// <summary>
	/// The reference check first covers both being null; otherwise the object casts avoid recursing
	/// into this operator, and only Type and Label are compared, ignoring the clip and extras.
	/// </summary>
	public static bool operator ==(SongActionSuggestion left, SongActionSuggestion right)
	{
		if (ReferenceEquals(left, right))
		{
			return true;
		}
		if ((object)left == null || (object)right == null)
		{
			return false;
		}
		return left.Type == right.Type && left.Label == right.Label;
	}

	public static bool operator !=(SongActionSuggestion left, SongActionSuggestion right)
	{
		return !(left == right);
	}

	public override string ToString()
	{
		return string.Format("[SongActionSuggestion: Type={0}, Label={1}]", Type, Label);
	}
}
