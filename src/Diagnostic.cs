/// <summary>
/// Base for a cancellable check that subclasses start with Run, halt with Stop, and report through
/// the stored success and failure callbacks.
/// </summary>
public abstract class Diagnostic
{
    protected Diagnostic(System.Action onSuccess, System.Action onFail)
    {
        OnFail = onFail;
        OnSuccess = onSuccess;
    }

    public abstract void Run();

    public abstract void Stop();

    protected System.Action OnFail { get; private set; }

    protected System.Action OnSuccess { get; private set; }
}
