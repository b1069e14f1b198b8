using System.Linq;

public static class EarPuzzleAnalytics
{
  public enum ePuzzleTaskFinishedState
  {
    ExitWithoutCompleting,
    ExitAfterCompleting
  }

  /// <summary>
  /// Tracks the the end of the task, along with some metadata
  /// </summary>
  /// <param name="taskId">The ID that identifies the task. This is set by the task itself</param>
  /// <param name="finishedState">If the user went through all the available puzzles, or skipped some</param>
  /// <param name="completedPuzzles">List of bools that indicates which puzzles were completed</param>
  public static void TrackTaskFinished(string taskId, ePuzzleTaskFinishedState finishedState, System.Collections.Generic.List<bool> completedPuzzles)
  {
    // With an empty list both counts are 0 and the failed list is an empty string.
    var metaData = new System.Collections.Generic.Dictionary<string, object>
      {
        { "Task ID", taskId },
        { "Finished State", finishedState.ToString() },
        { "Completed Puzzles", completedPuzzles.Count(b => b) },
        { "Max Puzzles", completedPuzzles.Count }
      };
    var noneArray = new string[] { };
    // Indices of unfinished puzzles: [true, false, false] gives "1,2".
    string[] failures = completedPuzzles
     .SelectMany((hasCompleted, idx) => hasCompleted ? noneArray : new[] { idx.ToString() })
     .ToArray();
    metaData.Add("Failed Puzzle List", string.Join(",", failures));

    Analytics.SendAnalytics("Ear Puzzle Finished", metaData, true, true);
  }
}
