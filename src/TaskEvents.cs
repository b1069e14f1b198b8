using System;

/// <summary>Tells listeners when the player completes a syllabus task (raised by its mission).</summary>
public static class TaskEvents
{
    public static event Action<Task> OnTaskCompleted;

    public static void TaskCompleted(Task task)
    {
        if (OnTaskCompleted != null)
        {
            OnTaskCompleted(task);
        }
    }

    /// <summary>Raised when a task's video has been watched to the end.</summary>
    public static event Action<Task> OnVideoFinished;

    public static void SendFinishedVideoEvent(Task task)
    {
        if (OnVideoFinished != null)
        {
            OnVideoFinished(task);
        }
    }
}
