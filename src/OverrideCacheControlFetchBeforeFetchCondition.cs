/*
 * Sends a request and, if the first response is not a success, resets Request and Resource to the
 * fallback url. It then sends once more through the non-virtual base Execute and hands that second
 * response to the caller as is. Parameters, headers and URL placeholders added earlier are reused
 * for the retry.
 */
using System;
using BestHTTP;
using BestHTTP.Cookies;

public class OverrideCacheControlFetchBeforeFetchCondition : ApiRequest
{
  public OverrideCacheControlFetchBeforeFetchCondition(string resource, string url, HTTPMethods httpMethod = HTTPMethods.Post, string baseUrl = null, bool isKeepAliveRequest = true)
    : base(resource, httpMethod, baseUrl, isKeepAliveRequest)
  {
    this.url = url;
  }

  string url;

  private void Regenerate()
  {
    // Clearing Request lets ExecuteInternal run again without throwing. Resource is replaced
    // because the first run rewrote it with substitutions and any query string.
    this.Request = null;
    Resource = url;
  }

  public override void Execute(Action<ApiResponse> callback = null)
  {
    base.Execute(resp => {
                      if(!resp.IsSuccess) {
                        Regenerate();
                        base.Execute(callback);
                      }
                      else if (callback != null) {
                        callback(resp);
                      }
                    }
    );
  }

  public override void Execute<T>(Action<ApiResponse<T>> callback)
  {
    base.Execute(
      (ApiResponse<T> resp) => {
                      if (!resp.IsSuccess) {
                        Regenerate();
                        base.Execute(callback);
                      }
                      else{
                       callback(resp);
                      }
                    }
    );
  }
}
