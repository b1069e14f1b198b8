/*
 * Holds exactly one of two values: a failure on the left or a success on the right. Each side is a
 * nested subclass that stores its value in a readonly field. Callers build one through Create or
 * an implicit conversion, then read it back through Switch instead of checking the type.
 */
using System;

/// <summary>
/// Usage: 
///MyClass1 Instance = new MyClass1();
///// Initialize instance here...
///Either&lt;List&lt;SongInfo&gt;, string&gt; result = Instance.ParseSongInfoRows(rows);
///result.Switch(
///    songInfoList =&gt; Debug.Log("list"),
///    error =&gt; Debug.Log("error"));
/// </summary>
/// <typeparam name="TLeft">Failure result type</typeparam>
/// <typeparam name="TRight">Success result type</typeparam>
public abstract class Either<TLeft, TRight>
{
    /// <summary>
    /// Each subclass overrides this to call only the callback for the side it holds, passing its
    /// stored value. The other callback is never invoked.
    /// </summary>
    public abstract void Switch(Action<TLeft> leftAction, Action<TRight> rightAction);

    protected Either()
    {
    }

    public class Left : Either<TLeft, TRight>
    {
        public readonly TLeft Value;

        public Left(TLeft value)
        {
            Value = value;
        }

        public override void Switch(Action<TLeft> leftAction, Action<TRight> rightAction)
        {
            leftAction(Value);
        }
    }

    public class Right : Either<TLeft, TRight>
    {
        public readonly TRight Value;

        public Right(TRight value)
        {
            Value = value;
        }

        public override void Switch(Action<TLeft> leftAction, Action<TRight> rightAction)
        {
            rightAction(Value);
        }
    }

    public static Either<TLeft, TRight> Create(TLeft value)
    {
        return new Left(value);
    }

    public static Either<TLeft, TRight> Create(TRight value)
    {
        return new Right(value);
    }

    /// <summary>
    /// Lets a method whose return type is Either return a plain TLeft or TRight value directly. The
    /// value's static type picks the overload, which decides which side gets built.
    /// </summary>
    public static implicit operator Either<TLeft, TRight>(TLeft value)
    {
        return Create(value);
    }

    public static implicit operator Either<TLeft, TRight>(TRight value)
    {
        return Create(value);
    }
}
