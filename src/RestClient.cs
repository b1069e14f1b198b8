using System;

/// <summary>
/// Sends RestRequests and hands their answers on as RestResponses. One client is kept per kind
/// of request by its callers.
/// </summary>
public class RestClient
{
    public void Execute<T>(RestRequest request, Action<RestResponse<T>> callback)
    {
        request.Execute<T>(result => callback(new RestResponse<T>(result)));
    }
}
