using UnityEngine;

/// <summary>
/// The answer to a request sent through RestClient or HttpJsonExecutor: success, status, text
/// and the data read from it.
/// </summary>
public class RestResponse<T>
{
    private readonly Result<T> result;

    public RestResponse(Result<T> result)
    {
        this.result = result;
    }

    public bool IsSuccess { get { return result.IsSuccess; } }

    public int Status { get { return result.Status; } }

    public string StringResponse { get { return result.StringResponse; } }

    public T Data { get { return result.Data; } }

    /// <summary>
    /// Logs the message with the response (status and text) as an error.
    /// </summary>
    public void LogError(string message)
    {
        Debug.LogError(message + ": " + this);
    }

    public override string ToString()
    {
        return result.ToString();
    }
}
