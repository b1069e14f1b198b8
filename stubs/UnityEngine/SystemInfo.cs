// Stand-in for UnityEngine.SystemInfo (the Unity engine's device facts): answers for this machine.
using System;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceModel { get { return "PC"; } }

        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }

        // A stable id for this machine and user, as the engine's is stable per device.
        public static string deviceUniqueIdentifier
        {
            get
            {
                string seed = Environment.MachineName + "/" + Environment.UserName;
                using (var md5 = System.Security.Cryptography.MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(seed));
                    return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
                }
            }
        }
    }
}
