/*
 * Extension helpers that chain two delegates so that the result runs them in order.
 */
using System;

public static class Functional
{
    public static Action<T> Then<T>(this Action<T> firstAction, Action<T> secondAction)
    {
        // A null on either side returns the other delegate unchanged, so chaining onto an unset
        // action needs no null check first.
        if (firstAction == null) return secondAction;
        if (secondAction == null) return firstAction;

        return x =>
        {
            firstAction(x);
            secondAction(x);
        };
    }

    public static Func<T0, T2> Then<T0, T1, T2>(this Func<T0, T1> f1, Func<T1, T2> f2)
    {
        return x => f2(f1(x));
    }
}
