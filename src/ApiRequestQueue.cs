/*
 * Keeps at most one request pending. Each Execute aborts the previous request and replaces it. A
 * finish callback is forwarded only when its response belongs to the current pending request, so
 * responses from superseded or cleared requests are dropped.
 */
using System;
using BestHTTP;
using UnityEngine;

public class ApiRequestQueue
{
  private ApiRequest pendingRequest = null;

  public void Execute(ApiRequest request, Action<ApiResponse> callback)
  {
    SetPendingRequest(request);
    request.Execute(resp => OnExecuteFinisned(resp, callback));
  }

  public void Execute<T>(ApiRequest request, Action<ApiResponse<T>> callback)
  {
    SetPendingRequest(request);
    request.Execute(
        (ApiResponse<T> resp) => OnExecuteFinished(resp, callback)
    );
  }

  public void Clear()
  {
    SetPendingRequest(null);
  }

  private void SetPendingRequest(ApiRequest request)
  {
    var previousRequest = this.pendingRequest;
    // The new request is stored before the old one is aborted, so any response the aborted request
    // still delivers no longer matches and is ignored.
    pendingRequest = request;

    if (previousRequest != null) {
      previousRequest.Abort();
    }
  }

  private void OnExecuteFinished<T>(ApiResponse<T> response, Action<ApiResponse<T>> callback)
  {
    if (pendingRequest != response.ApiRequest) {
      return;
    }
    pendingRequest = null;
    callback(response);
  }

  private void OnExecuteFinisned(ApiResponse response, Action<ApiResponse> callback)
  {
    if (pendingRequest != response.ApiRequest) {
      return;
    }

    pendingRequest = null;
    callback(response);
  }
}
