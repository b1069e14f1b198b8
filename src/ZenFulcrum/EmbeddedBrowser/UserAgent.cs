/*
 * Builds a browser-style user-agent string from a fixed platform token, the app's product name and
 * version, and the native library's version read as an ANSI string.
 */
using System.Runtime.InteropServices;

namespace ZenFulcrum.EmbeddedBrowser {
	public class UserAgent {
		public static string GetUserAgent() {
            var v = BrowserNative.zfb_getVersion();
			string version = Marshal.PtrToStringAnsi(v);

			string platform =
					"Windows NT 6.1";
			string userAgent = "Mozilla/5.0 (" + platform + "; Unity 3D; ZFBrowser 1.0.2; "
			                   + UnityEngine.Application.productName + " " +
			                   UnityEngine.Application.version + ") AppleWebKit/537.36 (KHTML, like Gecko) Chrome/" +
			                   version + " Safari/537.36";

			return userAgent;
		}
	}
}
