// Stands in for the Leanplum SDK's LeanplumFactory (LeanplumSDK); plain stand-in, not rebuilt.
namespace LeanplumSDK
{
    public static class LeanplumFactory
    {
        public static LeanplumSDKObject SDK { get; set; }
    }
}
