// Stands in for the Leanplum SDK's UtilsProvider (LeanplumSDK); plain stand-in, not rebuilt.
namespace LeanplumSDK
{
    public static class UtilsProvider
    {
        public static UnityUtils Utils { get; set; }
    }
}
