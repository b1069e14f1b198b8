/*
 * Keeps at most one ApiRequest in flight: starting a new request or cancelling aborts the previous
 * one. A completion is passed on only if its request is still the current one, so late results
 * from replaced requests are dropped.
 */
using System;

public class ApiRequestHandler
{
	private ApiRequest currentRequest;

	public void Execute(ApiRequest request, Action<ApiResponse> callback)
	{
		SetCurrentRequest(request);
		request.Execute((ApiResponse response) => OnRequestFinished(response, callback));
	}

	public void Execute<T>(ApiRequest request, Action<ApiResponse<T>> callback)
	{
		SetCurrentRequest(request);
		request.Execute<T>((ApiResponse<T> response) => OnExecuteFinished(response, callback));
	}

	public void CancelCurrentRequest()
	{
		SetCurrentRequest(null);
	}

	/// <summary>
	/// The field is replaced before the old request is aborted, so any completion the abort
	/// triggers no longer matches and is dropped.
	/// </summary>
	private void SetCurrentRequest(ApiRequest request)
	{
		ApiRequest previousRequest = currentRequest;
		currentRequest = request;
		if (previousRequest != null)
		{
			previousRequest.Abort();
		}
	}

	private void OnRequestFinished(ApiResponse response, Action<ApiResponse> callback)
	{
		if (currentRequest != response.ApiRequest)
		{
			return;
		}
		currentRequest = null;
		callback(response);
	}

	private void OnExecuteFinished<T>(ApiResponse<T> response, Action<ApiResponse<T>> callback)
	{
		if (currentRequest != response.ApiRequest)
		{
			return;
		}
		currentRequest = null;
		callback(response);
	}
}
