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
}
