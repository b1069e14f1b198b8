namespace ZQDCOZe
{
    /// <summary>
    /// The data that notifications may wait for: a teacher or assignment notification is held
    /// until that list has been fetched.
    /// </summary>
    public enum KfLEJNA
    {
        Teachers,
        Assignments
    }
}
