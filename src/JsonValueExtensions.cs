using System.Collections.Generic;

/// <summary>
/// Extension form of ConversionHelper.Get over parsed JSON (MiniJSON dictionaries and values):
/// <c>dict.Get&lt;int&gt;("capo", false, 0)</c>, <c>value.Get&lt;int&gt;(false, 0)</c>. Same rules: the value is
/// cast or converted to T; when that fails (or the key is missing) the fallback is returned if
/// allowFallback is true, otherwise it throws.
/// </summary>
public static class JsonValueExtensions
{
	public static T Get<T>(this Dictionary<string, object> data, string key, bool allowFallback = false, T fallbackValue = default(T))
	{
		return ConversionHelper.Get<T>(data, key, allowFallback, fallbackValue);
	}

	public static T Get<T>(this object data, bool allowFallback = false, T fallbackValue = default(T))
	{
		return ConversionHelper.Get<T>(data, allowFallback, fallbackValue);
	}
}
