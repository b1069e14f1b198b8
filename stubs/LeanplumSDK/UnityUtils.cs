// Stands in for the Leanplum SDK's Unity helpers object (LeanplumSDK); plain stand-in, not rebuilt.
namespace LeanplumSDK
{
    public class UnityUtils
    {
    }
}
