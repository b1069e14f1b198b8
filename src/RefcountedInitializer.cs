using System;

/// <summary>
/// Reference-counted global set-up: creating the first live instance of T calls Initialize,
/// disposing the last live one calls DeInitialize. Each instance counts once, however often it
/// is disposed.
/// </summary>
public abstract class RefcountedInitializer<T> : IDisposable where T : RefcountedInitializer<T>, new()
{
    static readonly object countLock = new object();
    static int liveCount;

    bool disposed;

    protected RefcountedInitializer()
    {
        lock (countLock)
        {
            if (liveCount == 0)
            {
                Initialize();
            }
            liveCount++;
        }
    }

    /// <summary>
    /// Takes one reference; dispose the result to give it back.
    /// </summary>
    public static IDisposable Enable()
    {
        return new T();
    }

    protected abstract void Initialize();

    protected abstract void DeInitialize();

    public void Dispose()
    {
        lock (countLock)
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            liveCount--;
            if (liveCount == 0)
            {
                DeInitialize();
            }
        }
    }
}
