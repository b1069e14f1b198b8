using UnityEngine;

/// <summary>
/// The app's connection to its server, set up once at start for the production or the test API
/// (as ApiAddresses says). Connect opens it and Disconnect closes it; calling either twice does
/// nothing more.
/// </summary>
public class MonniHandler
{
    public MonniHandler(bool isUsingProductionApi)
    {
        IsUsingProductionApi = isUsingProductionApi;
    }

    public bool IsUsingProductionApi { get; private set; }

    public bool Connected { get; private set; }

    public void Connect()
    {
        if (Connected)
        {
            return;
        }
        Connected = true;
        Debug.Log("Connected to the " + (IsUsingProductionApi ? "production" : "test") + " API at " + ApiAddresses.ApiAddress);
    }

    public void Disconnect()
    {
        if (!Connected)
        {
            return;
        }
        Connected = false;
        Debug.Log("Disconnected from the API");
    }
}
