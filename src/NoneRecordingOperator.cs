/*
 * An IDisposable with an empty Dispose, for use where a handle is required but nothing needs
 * releasing.
 */
using System;

public class NoneRecordingOperator : IDisposable
{
    public void Dispose() { }
}
