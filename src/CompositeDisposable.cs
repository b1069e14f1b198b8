/*
 * Collects disposables and disposes them together; Clear disposes every entry then empties the
 * list, so later Add calls start a fresh batch, and the finalizer also runs it.
 */
using System;
using System.Collections.Generic;

public class CompositeDisposable : IDisposable
{
    private readonly List<IDisposable> _disposables = new List<IDisposable>();

    public CompositeDisposable()
    {
    }

    ~CompositeDisposable()
    {
        Dispose();
    }

    public void Dispose()
    {
        Clear();
    }

    public void Clear()
    {
        foreach (var disposable in _disposables)
            disposable.Dispose();

        _disposables.Clear();
    }

    public void Add(IDisposable disposable)
    {
        _disposables.Add(disposable);
    }
}
