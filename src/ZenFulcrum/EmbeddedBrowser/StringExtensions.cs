/*
 * Compares characters one by one; returns false for a null argument or a longer prefix, and an
 * empty prefix matches.
 */
namespace ZenFulcrum.EmbeddedBrowser {
	public static class StringExtensions {
		public static bool SimpleStartsWith(this string str, string prefix) {
			if (str == null || prefix == null) {
				return false;
			}

			if (str.Length < prefix.Length) {
				return false;
			}

			for (int i = 0; i < prefix.Length; i++) {
				if (str[i] != prefix[i]) {
					return false;
				}
			}

			return true;
		}
	}
}
