using System;

/// <summary>
/// Something that counts the time the user spends playing (the lesson and ad schedule): a page
/// that plays holds the handle from StartConsumingPlaytime while it runs and disposes it when it
/// stops.
/// </summary>
public interface PlaytimeConsumer
{
    IDisposable StartConsumingPlaytime();
}
