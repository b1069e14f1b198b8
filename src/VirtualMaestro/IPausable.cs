namespace VirtualMaestro
{
    /// <summary>
    /// A meter that can be paused: while Paused it ignores what is played.
    /// </summary>
    public interface IPausable
    {
        bool Paused { get; set; }
    }
}
