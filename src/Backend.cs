using UniRx;

/// <summary>
/// A source of server data for the client: Data gives its latest value.
/// </summary>
public interface Backend
{
    IObservable<ClientTransferable> Data { get; }
}
