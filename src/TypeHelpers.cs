/*
 * Sends a value to one of several caller-supplied delegates according to its runtime type, acting
 * as a type switch written as extension methods on any value. The Action overloads run a side
 * effect, and the Func overloads return the chosen delegate's result. Each overload tests obj
 * against its type parameters in turn with is, casts it to the first type that fits and passes it
 * to the paired delegate. Otherwise the fallback gets obj as its static type TObj. No state is
 * kept between calls.
 */
using System;

/// <summary>
/// Each Match overload tests the types in argument order and runs only the first that fits, so a
/// base type listed before a derived one hides it; the fallback runs when none fit.
/// </summary>
public static class TypeHelpers
{
    /// <summary>
    /// The constraint T1 : TObj only allows types related to the static type of obj. T1 appears
    /// only as a delegate parameter, so it is inferred from an explicitly typed lambda parameter
    /// such as (string s) =&gt; ..., or else the type arguments must be written out.
    /// </summary>
    public static void Match<TObj, T1>(this TObj obj, Action<T1> action1, Action<TObj> otherwiseActionn)
        where T1 : TObj
    {
        // A null obj fails every is test and goes to the fallback action.
        if (obj is T1)
            action1((T1)obj);
        else
            otherwiseActionn(obj);
    }

    /// <summary>
    /// Put more specific types earlier; if T2 derives from T1, action2 is never reached.
    /// </summary>
    public static void Match<TObj, T1, T2>(this TObj obj,
        Action<T1> action1, Action<T2> action2, Action<TObj> otherwiseAction)
        where T1 : TObj
        where T2 : TObj
    {
        // Example with TObj object, T1 int and T2 string: passing "abc" fails the int test and
        // runs action2 with the string, while passing a boxed 5 runs action1 with the unboxed int.
        if (obj is T1)
            action1((T1)obj);
        else if (obj is T2)
            action2((T2)obj);
        else
            otherwiseAction(obj);
    }

    /// <summary>
    /// Only the chosen delegate is invoked, so the delegates that are not chosen are never called
    /// for that value. If the chosen one is null, invoking it throws NullReferenceException.
    /// </summary>
    public static void Match<TObj, T1, T2, T3>(this TObj obj,
        Action<T1> action1, Action<T2> action2, Action<T3> action3, Action<TObj> otherwiseAction)
        where T1 : TObj
        where T2 : TObj
        where T3 : TObj
    {
        // The is test and the cast name the same type, so the cast that follows a true test
        // succeeds; for a value type it unboxes a copy.
        if (obj is T1)
            action1((T1)obj);
        else if (obj is T2)
            action2((T2)obj);
        else if (obj is T3)
            action3((T3)obj);
        else
            otherwiseAction(obj);
    }

    /// <summary>
    /// Four typed slots; as in the shorter overloads, the order of the action parameters is the
    /// order of the tests.
    /// </summary>
    public static void Match<TObj, T1, T2, T3, T4>(this TObj obj,
        Action<T1> action1, Action<T2> action2, Action<T3> action3, Action<T4> action4, Action<TObj> otherwiseAction)
        where T1 : TObj
        where T2 : TObj
        where T3 : TObj
        where T4 : TObj
    {
        // Once a test succeeds, no later test runs, and any exception from the chosen action
        // reaches the caller unchanged.
        if (obj is T1)
            action1((T1)obj);
        else if (obj is T2)
            action2((T2)obj);
        else if (obj is T3)
            action3((T3)obj);
        else if (obj is T4)
            action4((T4)obj);
        else
            otherwiseAction(obj);
    }

    /// <summary>
    /// A value that fits several slots, such as a class and an interface it implements, goes to
    /// whichever of them is listed first.
    /// </summary>
    public static void Match<TObj, T1, T2, T3, T4, T5>(this TObj obj,
        Action<T1> action1, Action<T2> action2, Action<T3> action3, Action<T4> action4, Action<T5> action5,
        Action<TObj> otherwiseAction)
        where T1 : TObj
        where T2 : TObj
        where T3 : TObj
        where T4 : TObj
        where T5 : TObj
    {
        // The chain adds one else-if per slot, and the final else catches everything that fit none
        // of T1 to T5.
        if (obj is T1)
            action1((T1)obj);
        else if (obj is T2)
            action2((T2)obj);
        else if (obj is T3)
            action3((T3)obj);
        else if (obj is T4)
            action4((T4)obj);
        else if (obj is T5)
            action5((T5)obj);
        else
            otherwiseAction(obj);
    }

    /// <summary>
    /// Seven typed slots, tested from T1 to T7 before the fallback.
    /// </summary>
    public static void Match<TObj, T1, T2, T3, T4, T5, T6, T7>(this TObj obj,
        Action<T1> action1, Action<T2> action2, Action<T3> action3, Action<T4> action4, Action<T5> action5,
        Action<T6> action6, Action<T7> action7, Action<TObj> otherwiseAction)
        where T1 : TObj
        where T2 : TObj
        where T3 : TObj
        where T4 : TObj
        where T5 : TObj
        where T6 : TObj
        where T7 : TObj
    {
        // Only one delegate runs per call, even when obj fits several of these types.
        if (obj is T1)
            action1((T1)obj);
        else if (obj is T2)
            action2((T2)obj);
        else if (obj is T3)
            action3((T3)obj);
        else if (obj is T4)
            action4((T4)obj);
        else if (obj is T5)
            action5((T5)obj);
        else if (obj is T6)
            action6((T6)obj);
        else if (obj is T7)
            action7((T7)obj);
        else
            otherwiseAction(obj);
    }

    /// <summary>
    /// func1 when obj is a T1, otherwise otherwiseFunc.
    /// </summary>
    public static TResult Match<TResult, TObj, T1>(this TObj obj, Func<T1, TResult> func1, Func<TObj, TResult> otherwiseFunc)
        where T1 : TObj
    {
        // Example: Match<int, object, string>(obj, s => s.Length, o => -1) returns 3 for "abc" and
        // -1 for a boxed 5.
        if (obj is T1)
            return func1((T1)obj);
        else return otherwiseFunc(obj);
    }

    /// <summary>
    /// The Func overloads return the chosen delegate's result, with the same first-match rule and
    /// null going to otherwiseFunc.
    /// </summary>
    public static TResult Match<TResult, TObj, T1, T2>(this TObj obj, Func<T1, TResult> func1, Func<T2, TResult> func2, Func<TObj, TResult> otherwiseFunc)
        where T1 : TObj
        where T2 : TObj
    {
        // With T1 string and T2 object, every non-null value returns from func1 or func2, so
        // otherwiseFunc can only receive null.
        if (obj is T1)
            return func1((T1)obj);
        else if (obj is T2)
            return func2((T2)obj);
        else return otherwiseFunc(obj);
    }

    /// <summary>
    /// TResult must be the same for every func, so all branches hand back one result type.
    /// </summary>
    public static TResult Match<TResult, TObj, T1, T2, T3>(this TObj obj,
        Func<T1, TResult> func1, Func<T2, TResult> func2, Func<T3, TResult> func3, Func<TObj, TResult> otherwiseFunc)
        where T1 : TObj
        where T2 : TObj
        where T3 : TObj
    {
        // Each branch returns at once, so no later test runs after a match.
        if (obj is T1)
            return func1((T1)obj);
        else if (obj is T2)
            return func2((T2)obj);
        else if (obj is T3)
            return func3((T3)obj);
        else return otherwiseFunc(obj);
    }

    /// <summary>
    /// Four typed slots, tested in argument order before the fallback.
    /// </summary>
    public static TResult Match<TResult, TObj, T1, T2, T3, T4>(this TObj obj,
        Func<T1, TResult> func1, Func<T2, TResult> func2, Func<T3, TResult> func3, Func<T4, TResult> func4, Func<TObj, TResult> otherwiseFunc)
        where T1 : TObj
        where T2 : TObj
        where T3 : TObj
        where T4 : TObj
    {
        // The result is that of the first func whose type fits; the fallback's result is used only
        // when none fit.
        if (obj is T1)
            return func1((T1)obj);
        else if (obj is T2)
            return func2((T2)obj);
        else if (obj is T3)
            return func3((T3)obj);
        else if (obj is T4)
            return func4((T4)obj);
        else
            return otherwiseFunc(obj);
    }

    /// <summary>
    /// Five typed slots; the checks run from func1 to func5.
    /// </summary>
    public static TResult Match<TResult, TObj, T1, T2, T3, T4, T5>(this TObj obj,
        Func<T1, TResult> func1, Func<T2, TResult> func2, Func<T3, TResult> func3, Func<T4, TResult> func4, Func<T5, TResult> func5,
        Func<TObj, TResult> otherwiseFunc)
        where T1 : TObj
        where T2 : TObj
        where T3 : TObj
        where T4 : TObj
        where T5 : TObj
    {
        // If T3 is a base type of T5, a T5 value returns from func3 and func5 is never reached.
        if (obj is T1)
            return func1((T1)obj);
        else if (obj is T2)
            return func2((T2)obj);
        else if (obj is T3)
            return func3((T3)obj);
        else if (obj is T4)
            return func4((T4)obj);
        else if (obj is T5)
            return func5((T5)obj);
        else
            return otherwiseFunc(obj);
    }

    /// <summary>
    /// Nine type slots plus a fallback; the order of checks follows the order of the func
    /// arguments.
    /// </summary>
    public static TResult Match<TResult, TObj, T1, T2, T3, T4, T5, T6, T7, T8, T9>(this TObj obj,
        Func<T1, TResult> func1, Func<T2, TResult> func2, Func<T3, TResult> func3, Func<T4, TResult> func4, Func<T5, TResult> func5,
        Func<T6, TResult> func6, Func<T7, TResult> func7, Func<T8, TResult> func8, Func<T9, TResult> func9,
        Func<TObj, TResult> otherwiseFunc)
        where T1 : TObj
        where T2 : TObj
        where T3 : TObj
        where T4 : TObj
        where T5 : TObj
        where T6 : TObj
        where T7 : TObj
        where T8 : TObj
        where T9 : TObj
    {
        // The chain is the same as in the shorter overloads, extended to nine tests, and the
        // fallback runs only after all nine fail.
        if (obj is T1)
            return func1((T1)obj);
        else if (obj is T2)
            return func2((T2)obj);
        else if (obj is T3)
            return func3((T3)obj);
        else if (obj is T4)
            return func4((T4)obj);
        else if (obj is T5)
            return func5((T5)obj);
        else if (obj is T6)
            return func6((T6)obj);
        else if (obj is T7)
            return func7((T7)obj);
        else if (obj is T8)
            return func8((T8)obj);
        else if (obj is T9)
            return func9((T9)obj);
        else
            return otherwiseFunc(obj);
    }
}
