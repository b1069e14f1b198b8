/*
 * Shares one IDisposable among several owners and disposes it when the last owner lets go. Every
 * handle points at a common ReferenceState holding the target and an Interlocked counter. Create
 * starts at 1, each Reference makes a new handle and adds 1, and each handle's first Dispose
 * subtracts 1.
 */
using System;
using System.Threading;

public class ReferenceCounted<T>
    : IDisposable
    where T : class, IDisposable
{
    private class ReferenceState
    {
        public ReferenceState(T target)
        {
            this.Target = target;
            refCount = 1;
        }

        public int RefCount { get { return refCount; } }

        public T Target { get; private set; }

        public ReferenceState Reference()
        {
            Interlocked.Increment(ref refCount);
            return this;
        }

        public void Dereference()
        {
            // Only the decrement that reaches exactly 0 disposes and clears the target. Example:
            // Create gives 1 and Reference gives 2; disposing both handles gives 1, then 0 on the
            // second.
            if (Interlocked.Decrement(ref refCount) == 0)
            {
                Target.Dispose();
                Target = null;
            }
        }

        int refCount;
    }

    readonly ReferenceState state;

    private ReferenceCounted(ReferenceState state)
    {
        this.state = state;
        this.HoldsReference = true;
    }

    public static ReferenceCounted<T> Create(T target)
    {
        return new ReferenceCounted<T>(new ReferenceState(target));
    }

    public ReferenceCounted<T> Reference()
    {
        ThrowIfDisposed();
        return new ReferenceCounted<T>(state.Reference());
    }

    /// <summary>
    /// HoldsReference turns a repeated Dispose on the same handle into a no-op, so one handle never
    /// subtracts twice.
    /// </summary>
    public void Dispose()
    {
        if (HoldsReference)
        {
            state.Dereference();
            HoldsReference = false;
        }
    }

    /// <summary>
    /// Counts owners across every handle sharing this state, not only this one.
    /// </summary>
    public int GlobalRefCount { get { return state.RefCount; } }
    public bool HoldsReference { get; private set; }

    public T Target { get { ThrowIfDisposed(); return state.Target; } }

    void ThrowIfDisposed()
    {
        if (!HoldsReference)
            throw new ObjectDisposedException(typeof(ReferenceCounted<T>).Name);
    }

    public override bool Equals(object obj)
    {
        var other = obj as ReferenceCounted<T>;
        return other != null
            && object.ReferenceEquals(this.Target, other.Target);
    }

    public override int GetHashCode()
    {
        return HoldsReference ? Target.GetHashCode() : 0;
    }

    public static bool operator==(ReferenceCounted<T> lhs, ReferenceCounted<T> rhs)
    {
        return (object.ReferenceEquals(lhs, null) && object.ReferenceEquals(rhs, null))
            || (!object.ReferenceEquals(lhs, null) && lhs.Equals(rhs));
    }

    public static bool operator !=(ReferenceCounted<T> lhs, ReferenceCounted<T> rhs)
    {
        return !(lhs == rhs);
    }
}

public static class ReferenceCounted
{
    public static ReferenceCounted<T> Create<T>(T target)
        where T : class, IDisposable
    {
        // A null target yields a null handle, not a counted wrapper.
        return target == null ? null : ReferenceCounted<T>.Create(target);
    }

    public static void Assign<T>(ref ReferenceCounted<T> self, ReferenceCounted<T> target)
        where T : class, IDisposable
    {
        // Equality compares targets, so assigning a handle for the same object leaves the current
        // reference as it is.
        if (self == target)
            return;
        Disposable.SafeDispose(ref self);
        // self gets a fresh handle from Reference with its own count, so the caller's target
        // handle stays the caller's to dispose.
        self = target == null ? null : target.Reference();
    }

    public static T TargetIfNotNull<T>(this ReferenceCounted<T> self)
        where T : class, IDisposable
    {
        return self == null ? null : self.Target;
    }
}
