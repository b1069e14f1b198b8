// Stands in for the Leanplum SDK's platform object (LeanplumSDK); plain stand-in, not rebuilt.
namespace LeanplumSDK
{
    public abstract class LeanplumSDKObject
    {
    }
}
