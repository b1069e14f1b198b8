/*
 * Logs "Task Started" and "Task Finished" analytics events for a task, each one twice, with the
 * task's title, id, type and a source label.
 */
using System.Collections.Generic;

public static class TaskAnalytics {

	public static void TrackTaskStarted(Task task)
	{
		var properties = new Dictionary<string, string>();
		properties["name"] = task.Title;
		properties["id"] = task.Id;
		properties["type"] = task.Type;
		properties["source"] = GetSource();
		
		// The two calls for each event differ only in the id key ("id" here, "task_id" below) and
		// in the last two boolean arguments, which are swapped between them.
		Analytics.LogEvent("Task Started", "Game", string.Empty, properties, false, true);

		var taskProperties = new Dictionary<string, string>();
		taskProperties["name"] = task.Title;
		taskProperties["task_id"] = task.Id;
		taskProperties["type"] = task.Type;
		taskProperties["source"] = GetSource();
		
		Analytics.LogEvent("Task Started", "Game", string.Empty, taskProperties, true, false);
	}

	public static void TrackTaskFinished(Task task)
	{
		var properties = new Dictionary<string, string>();
		properties["name"] = task.Title;
		properties["id"] = task.Id;
		properties["type"] = task.Type;
		properties["source"] = GetSource();
		
		Analytics.LogEvent("Task Finished", "Game", string.Empty, properties, false, true);

		var taskProperties = new Dictionary<string, string>();
		taskProperties["name"] = task.Title;
		taskProperties["task_id"] = task.Id;
		taskProperties["type"] = task.Type;
		taskProperties["source"] = GetSource();
		
		Analytics.LogEvent("Task Finished", "Game", string.Empty, taskProperties, true, false);
	}

	/// <summary>
	/// Reports "Daily Lesson" only while a daily lesson is active and its stage is running. Any
	/// other state, including an active lesson with no running stage, is labelled "Mission".
	/// </summary>
	private static string GetSource() {
		return DailyLesson.IsLessonActive && DailyLesson.IsStageRunning ? "Daily Lesson" : "Mission";
	}
}
