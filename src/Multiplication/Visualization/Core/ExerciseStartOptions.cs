/*
 * Holds the settings for starting an exercise as public mutable fields, with factory methods that
 * each set at most one field.
 */
namespace Multiplication.Visualization.Core
{
	public class ExerciseStartOptions
	{
		public ExercisePlayMode PlayMode;

		public int? Part;

		public bool StartInPracticeMode;

		public int RecordingRequestCount;

		public bool StartInMasteryMode;

		public bool ImportPreviewMode;

		public bool? UseGentleTimingTextsOverride;

		public bool WasStartedFromGuidedLesson;

		/// <summary>
		/// Every field keeps its type default: PlayMode is the enum's zero value, Part and
		/// UseGentleTimingTextsOverride are null, flags are false and RecordingRequestCount is
		/// zero.
		/// </summary>
		public static ExerciseStartOptions Default()
		{
			return new ExerciseStartOptions();
		}

		public static ExerciseStartOptions WithPlayMode(ExercisePlayMode playMode)
		{
			return new ExerciseStartOptions { PlayMode = playMode };
		}

		public static ExerciseStartOptions PracticeMode()
		{
			return new ExerciseStartOptions { StartInPracticeMode = true };
		}
	}
}
