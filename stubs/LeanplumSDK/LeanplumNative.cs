// Stands in for the Leanplum SDK's native platform object (LeanplumSDK); plain stand-in, not rebuilt.
namespace LeanplumSDK
{
    public class LeanplumNative : LeanplumSDKObject
    {
    }
}
