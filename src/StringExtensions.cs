/*
 * String helpers: ellipsis cuts a string to maxLength characters counting the ellipsis ("guitar"
 * with 4 gives "gui…"), and ToEnum parses case-insensitively, returning defaultValue on any
 * failure.
 */
using System;
using Newtonsoft.Json.Linq;

public static class StringExtensions
{
    public static string ellipsis(this string s, int maxLength)
    {
        return s.Length > maxLength ? s.Substring(0, maxLength - 1) + "…" : s;
    }

	public static T ToEnum<T>(this string val, T defaultValue)
	{
		try 
		{
			return (T) Enum.Parse (typeof(T), val, true);
		} catch(Exception) 
		{
			return defaultValue;
		}
	}
}
