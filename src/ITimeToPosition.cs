/*
 * Maps a time offset to a position value of type T.
 */
using System;

public interface ITimeToPosition<T> 
{
    T GetPosition(TimeSpan timeSpan);
}
