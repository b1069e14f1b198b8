using System;

/// <summary>
/// Sends an ApiRequest and reads its JSON answer as T, handing the outcome on as a RestResponse.
/// </summary>
public class HttpJsonExecutor
{
    public void Execute<T>(ApiRequest request, Action<RestResponse<T>> callback)
    {
        request.Execute<T>(response => callback(new RestResponse<T>(new Result<T>(response, response.Data))));
    }
}
