namespace ZQDCOZe
{
    /// <summary>
    /// How a fetch of a dependency (teachers, assignments) ended.
    /// </summary>
    public enum cGEJbQe
    {
        Success,
        Failure
    }
}
