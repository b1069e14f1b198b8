/*
 * Immutable record of one task part: its index, the stars shown for it and whether it is done.
 */
namespace Privaren.Models
{
    /// <summary>
    /// Part information for a task.
    /// </summary>
    public class TaskPart
    {
        public TaskPart(int part_index, int starCount, bool taskDone)
        {
            PartIndex = part_index;
            StarCount = starCount;
            Done = taskDone;
        }

        public int PartIndex { get; private set; }

        public bool Done { get; private set; }

        public int StarCount { get; private set; }
    }
}
