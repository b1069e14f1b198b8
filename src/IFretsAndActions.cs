/*
 * Joins fret access and indexed action access, adding a string count.
 */
using MusicRepresentations;

public interface IFretsAndActions : IFrets, IActions
{
    int StringCount { get; }
}

public interface IActions
{
    ActionType this[int actionIndex] { get; }

    int Length { get; }
}
