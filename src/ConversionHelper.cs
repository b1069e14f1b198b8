using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;
using System.Text.RegularExpressions;
using Analysis;
using UnityEngine.Assertions;

using Object = System.Object;

public static class ConversionHelper
{
    /// <summary>
    /// This Get-Method will try to cast the given Object to the given type T and returns it. If casting fails with the given type it
    /// will try to convert it by System.Convert
    /// </summary>
    /// <typeparam name="T">The type you want to get</typeparam>
    /// <param name="data">The data you want to get/convert</param>
    /// <param name="allowFallback">
    /// A flag which determines (if a fallback value is given) if a Exception should be thrown. True: the fallback value will be taken
    /// and the method will not throw Exception. False: the method will throw Exception of the given data can't be casted or converted
    /// to the given type
    /// </param>
    /// <param name="fallback">A fallback value which will be returned if the 'allowFallback' flag is true</param>
    /// <returns>Return: T</returns>
    /// <exception cref="Exception">Is thrown when the 'allowFallback' flag is false and the data can't be casted or converted to the given type</exception>
    public static T Get<T>(Object data, bool allowFallback = false, T fallback = default(T))
    {
        // Null data throws even when allowFallback is true; the fallback only covers a failed cast
        // or conversion.
        if (data == null)
        {
            throw new Exception("The given data is null!");
        }

        // try to cast data
        try
        {
            // An exact type match is returned unchanged. Anything else goes through
            // Convert.ChangeType with the invariant culture, so "1.5" parses as 1.5 whatever the
            // device locale.
            if (data is T)
            {
                return (T) data;
            }

            // if cast didn't succeed: try to convert the data
            data = Convert.ChangeType(data, typeof(T), CultureInfo.InvariantCulture);
        }
        catch
        {
            // Any exception from the cast or conversion counts as a failed conversion. For
            // example, 300 into a byte overflows and leads to the fallback or the exception below.
            data = null;
        }

        // test if fallback is allowed
        if (allowFallback && data == null)
        {
            data = fallback;
        }
        // or throw exception if data is null
        else if (data == null)
        {
            throw new Exception("Data couldn't be found or converted into " + typeof(T).Name);
        }

        return (T) data;
    }

    /// <summary>
    /// Same as "Get" above but with a given key in an dictionary
    /// </summary>
    /// <param name="data">The dictionary holding the value</param>
    /// <param name="key">The key of the value</param>
    /// <param name="allowFallback">True: the fallback value is returned instead of throwing</param>
    /// <param name="fallback">The value returned if the key is missing or can't be converted</param>
    /// <typeparam name="T">The type you want to get</typeparam>
    /// <returns>Return: T</returns>
    public static T Get<T>(Dictionary<string, Object> data, string key, bool allowFallback = false, T fallback = default(T))
    {
        if (key == null)
        {
            throw new Exception("The given Key is null!");
        }
        if (data == null)
        {
            throw new Exception("The given data is null! Key: " + key);
        }

        Object value;
        // For a missing key with allowFallback, value stays null after TryGetValue and the
        // fallback is returned. A key holding null also ends in the fallback or the conversion
        // exception.
        if (data.TryGetValue(key, out value))
        {
            try
            {
                if (value is T)
                {
                    return (T) value;
                }

                value = Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch
            {
                value = null;
            }
        }
        else if (!allowFallback)
        {
            throw new Exception("Key '" + key + "' couldn't be found");
        }

        if (allowFallback && value == null)
        {
            value = fallback;
        }
        else if (value == null)
        {
            throw new Exception("Key '" + key + "' couldn't be converted into " + typeof(T).Name);
        }

        return (T) value;
    }
    
    public static string EncodeBase64( string text ) {
        var plainTextBytes = Encoding.UTF8.GetBytes( text );
        return Convert.ToBase64String( plainTextBytes );
    }

    /// <summary>
    /// Gets the first three-digit number contained in a given stage Name E.g. Disco012
    /// </summary>
    /// <param name="stage"> Stage Name input</param>
    /// <returns> The number, or 0 if there is none</returns>
    public static int GetStageNumber(string stage) {
        int number = 0;
        // Takes the first run of three digits anywhere in the name, e.g. "Disco012" gives 12 and
        // "Stage1234" gives 123. No match gives an empty Value and so 0.
        string match = Regex.Match(stage, "\\d\\d\\d").Value;
        if (!string.IsNullOrEmpty(match)) {
            number = Convert.ToInt32(match);
        }
        return number;
    }
    
    /// <summary>
    /// Casts all Items of a list to a specific type.
    /// Usefull when you get a list out of a YAML file. It will be a list of type Object but it will consist only of
    /// dictionaries.
    /// </summary>
    /// <param name="members">The list you want to convert items of</param>
    /// <typeparam name="T">The new type</typeparam>
    /// <returns>Return: List&lt;T&gt;</returns>
    public static List<T> ConvertListItemTypesTo<T>(this List<Object> members) where T : class
    {
        List<T> result = new List<T>();
        for (var i = 0; i < members.Count; i++)
        {
            // Each item uses Get without a fallback, so a single null or unconvertible item throws
            // and no partial list is returned.
            result.Add(Get<T>(members[i]));
        }

        return result;
    }
}
