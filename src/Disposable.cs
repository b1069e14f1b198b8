/*
 * Helpers for disposing fields passed by reference and for building an IDisposable from a
 * delegate. Each SafeDispose or SafeDisposeAll call nulls the caller's variable after disposing
 * it, so calling again on the same field does nothing. The SafeAssign overloads dispose the old
 * value before storing its replacement.
 */
using System;
using System.Collections.Generic;

public static class Disposable
{
    public static bool SafeDispose<T>(ref T object_) where T: class, IDisposable
    {
        if (object_ != null)
        {
            object_.Dispose();
            object_ = null;
            return true;
        }
        return false;
    }

    public static void SafeAssign<T>(ref T object_, Func<T> create) where T: class, IDisposable
    {
        // The old instance is disposed before create runs, so if create throws, the field is left
        // null rather than holding a disposed object.
        SafeDispose(ref object_);
        object_ = create();
    }

    /// <summary>
    /// Disposes the old instance and keeps the given one (which the caller made already).
    /// </summary>
    public static void SafeAssign<T>(ref T object_, T value) where T: class, IDisposable
    {
        SafeDispose(ref object_);
        object_ = value;
    }

    public static void SafeDisposeAll<T>(ref T[] array) where T: IDisposable
    {
        if (array != null)
        {
            // Elements are disposed in order; the variable is set to null only after every element
            // has been disposed.
            foreach (var obj in array)
            {
                obj.Dispose();
            }
            array = null;
        }
    }

    public static void SafeDisposeAll<T>(ref List<T> list) where T: IDisposable
    {
        if (list != null)
        {
            foreach (var obj in list)
            {
                obj.Dispose();
            }
            list = null;
        }
    }

    public static IDisposable FromAction(Action action)
    {
        return new AnonymousDisposable(action);
    }

    /// <summary>
    /// Runs the wrapped action at most once, however many times Dispose is called.
    /// </summary>
    public class AnonymousDisposable : IDisposable
    {
        private bool isDisposed;
        private readonly Action onDispose;
        
        public AnonymousDisposable(Action onDispose)
        {
            this.onDispose = onDispose;
        }
        
        public void Dispose()
        {
            if (!isDisposed)
            {
                // The flag is set before the action runs, so a Dispose call made from inside the
                // action, or after the action threw, does not run it again.
                isDisposed = true;
                onDispose(); 
            }
        }
    }
}
