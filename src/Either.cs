/*
 * Filters an Either stream to its Right cases and emits their unwrapped values.
 */
using UniRx;

public static class Either
{
    public static IObservable<TRight> SelectRight<TLeft, TRight>(this IObservable<Either<TLeft, TRight>> source)
    {
        return source.Select(x => x as Either<TLeft, TRight>.Right).Where(x => x != null).Select(x => x.Value);
    }
}
