// Stands in for BestHTTP's HTTPRequestStates (working replacement of the BestHTTP HTTP client).
// The order matters: callers compare with '<' and '>=' against Finished.
namespace BestHTTP
{
    public enum HTTPRequestStates
    {
        Initial,
        Queued,
        Processing,
        Finished,
        Error,
        Aborted,
        ConnectionTimedOut,
        TimedOut
    }
}
