using System;
using UniRx;

/// <summary>
/// The live content of a special home row (e.g. the favourite songs): songs come and go while the
/// row follows the collection. Disposing stops following.
/// </summary>
public interface HomeContentProvider : IDisposable
{
    ReactiveCollection<Song> Songs { get; }
}
