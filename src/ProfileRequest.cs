using System;

/// <summary>
/// The profile load that ProfileManager runs (/profile). One runs at a time; a cancelled one never
/// calls back, so a cancelled login cannot finish later and set a profile.
/// </summary>
public class ProfileRequest
{
    private ApiRequest pending;

    public void Execute(ApiRequest request, Action<ApiResponse> onFinish)
    {
        Cancel();
        pending = request;
        request.Execute(response =>
        {
            if (pending != request)
            {
                return;
            }
            pending = null;
            if (onFinish != null)
            {
                onFinish(response);
            }
        });
    }

    public void Cancel()
    {
        ApiRequest request = pending;
        pending = null;
        if (request != null)
        {
            request.Abort();
        }
    }
}
