/*
 * Generic read-only pair of start and end values of type T.
 */
namespace Privaren.Utilities
{
    public interface IRange<T> {
        T Start { get; }
        T End { get; }
    }
}
