/*
 * Stores profile values as a string-keyed dictionary of boxed objects, with typed Set and Get
 * overloads that control which value types are written and how stored values are converted on
 * read. Incoming IDictionary data enters through MergeWithExistingData, which overwrites, or
 * through OverWriteIfEmpty, which keeps the larger number. Both rewrite dots in keys to dashes and
 * recurse into nested dictionaries through GetNested, which converts raw nested dictionaries into
 * PlayerProfileDictionary instances in place. When PartOfUserProfile is true, every Set call and
 * both merges raise the shared ProfileManager.ProfileDirty flag, and GetNested passes that flag
 * down to child dictionaries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class PlayerProfileDictionary: Dictionary<string, object>
{
    /// <summary>
    /// Defaults to false, so a dictionary built this way never touches ProfileManager.ProfileDirty
    /// unless GetNested later copies a parent's flag onto it.
    /// </summary>
    public PlayerProfileDictionary(bool partOfUserProfile = false)
    {
        this.PartOfUserProfile = partOfUserProfile;
    }
    /// <summary>
    /// Copies the entries of any IDictionary through MergeWithExistingData, so dotted keys become
    /// dashed and nested dictionaries are converted the same way as in a merge; GetNested relies on
    /// this constructor to replace a raw nested dictionary.
    /// </summary>
    public PlayerProfileDictionary(System.Collections.IDictionary oldDictionary)
    {
        if (this.PartOfUserProfile)
        {
            ProfileManager.ProfileDirty = true;
        }
        this.MergeWithExistingData(oldDictionary);
    }
    
    /// <summary>
    /// Defines whether this instace of profile dictionary is part of the user profile and, 
    /// also whether ProfileManager.ProfileDirty should be set to true on adding new elements.
    /// </summary>
    public bool PartOfUserProfile { get; private set; }

    /// <summary>
    /// Each Set overload raises ProfileDirty before writing when this dictionary belongs to the
    /// user profile; the typed overloads limit stored values to the types that the merges and Get
    /// overloads recognise.
    /// </summary>
    public void Set(string key, string value)
    {
        if (this.PartOfUserProfile)
        {
            ProfileManager.ProfileDirty = true;
        }
        this[key] = value;
    }

    public void Set(string key, int value)
    {
        if (this.PartOfUserProfile)
        {
            ProfileManager.ProfileDirty = true;
        }
        this[key] = value;
    }

    public void Set(string key, long value)
    {
        if (this.PartOfUserProfile)
        {
            ProfileManager.ProfileDirty = true;
        }
        this[key] = value;
    }

    public void Set(string key, float value)
    {
        if (this.PartOfUserProfile)
        {
            ProfileManager.ProfileDirty = true;
        }
        this[key] = value;
    }

    public void Set(string key, double value)
    {
        if (this.PartOfUserProfile)
        {
            ProfileManager.ProfileDirty = true;
        }
        this[key] = value;
    }

    public void Set(string key, bool value)
    {
        if (this.PartOfUserProfile)
        {
            ProfileManager.ProfileDirty = true;
        }
        this[key] = value;
    }

    public void Set(string key, System.Collections.IDictionary value)
    {
        if (this.PartOfUserProfile)
        {
            ProfileManager.ProfileDirty = true;
        }
        this[key] = value;
    }

    public void Set(string key, System.Collections.IList value)
    {
        if (this.PartOfUserProfile)
        {
            ProfileManager.ProfileDirty = true;
        }
        this[key] = value;
    }

    // Merges the data from the old dictionary that currently is passed in from the server.
    public void MergeWithExistingData(System.Collections.IDictionary idict)
    {
        // The dirty flag is raised once up front, even if idict is empty or every entry is
        // skipped.
        if (this.PartOfUserProfile)
        {
            ProfileManager.ProfileDirty = true;
        }

        // Keys are enumerated as strings, so an IDictionary with non-string keys throws here,
        // outside the per-entry try block.
        foreach (string key in idict.Keys)
        {
            try
            {
                // Empty keys and null values are skipped, so a null coming from the source never
                // removes or blanks an existing entry.
                if (key == string.Empty || idict[key] == null)
                {
                    continue;
                }
                string safeKey = key.Replace(".", "-"); // this is needed to make Dot DAWG not to break up object fields accessed through its bracket notation
                var currentValue = idict[key];

                // Exact type checks route each scalar to its matching Set overload; a boxed short
                // or decimal, for example, falls through to the warning branch and is not stored.
                var currentType = currentValue.GetType();
                if (currentType == typeof(long))
                {
                    long longIn = (long)currentValue;
                    this.Set(safeKey, longIn);
                }
                else if (currentType == typeof(int))
                {
                    int intIn = (int)currentValue;
                    this.Set(safeKey, intIn);
                }
                else if (currentType == typeof(bool))
                {
                    bool boolIn = (bool)currentValue;
                    this.Set(safeKey, boolIn);
                }
                else if (currentType == typeof(float))
                {
                    float floatIn = (float)currentValue;
                    this.Set(safeKey, floatIn);
                }
                else if (currentType == typeof(double))
                {
                    double doubleIn = (double)currentValue;
                    this.Set(safeKey, doubleIn);
                }
                else if (currentType == typeof(string))
                {
                    string stringIn = (string)currentValue;
                    this.Set(safeKey, stringIn);
                }
                else if (currentValue is System.Collections.IList)
                {
                    System.Collections.IList endValue = currentValue as System.Collections.IList;
                    this.Set(safeKey, endValue);
                }
                else if (currentValue is System.Collections.IDictionary)
                {
                    var dictionaryValue = currentValue as System.Collections.IDictionary;
                    // GetNested creates an empty child when safeKey is absent, so a new nested
                    // dictionary is merged into a fresh PlayerProfileDictionary instead of being
                    // stored raw. It returns null only when the existing value is neither a
                    // dictionary nor an empty list, and then the incoming dictionary replaces it
                    // as is.
                    var innerData = this.GetNested(safeKey);
                    if (innerData != null)
                    {
                        // Recursion merges key by key, so entries already present in the child and
                        // missing from the incoming data are kept.
                        innerData.MergeWithExistingData(dictionaryValue);
                    }
                    else
                    {
                        this.Set(safeKey, dictionaryValue);
                    }
                }
                else
                {
                    Debug.LogWarning("No support for merging type " + currentType + " from value " + currentValue + " in profile dictionary.");
                }
            }
            catch (System.Exception e)
            {
            }
        }
    }

    /// <summary>
    /// Merges the data from the dictionary that is passed in. Keys that are missing are added as they are,
    /// numeric values keep the larger of the existing and the new value.
    /// </summary>
    public void OverWriteIfEmpty(System.Collections.IDictionary idict)
    {
        if (this.PartOfUserProfile)
        {
            ProfileManager.ProfileDirty = true;
        }

        // Keys are enumerated as strings, so a non-string key throws here, outside the per-entry
        // try block.
        foreach (string key in idict.Keys)
        {
            try
            {
                if (key == string.Empty || idict[key] == null)
                {
                    continue;
                }

                string safeKey = key.Replace (".", "-"); // this is needed to make Dot DAWG not to break up object fields accessed through its bracket notation

                // The test uses the dashed key, so an incoming "a.b" counts as present when "a-b"
                // already exists.
                if (!this.ContainsKey(safeKey))
                {
                    // Missing entries are stored as the raw incoming object without type
                    // conversion, so a nested IDictionary stays a plain dictionary until GetNested
                    // converts it.
                    this[safeKey] = idict[key];
                    continue; // if does not contain, simply place the object in the dict
                }

                var currentValue = idict[key];
                
                var currentType = currentValue.GetType();
                if (currentType == typeof(long))
                {
                    // Convert is used for the existing value because it may be boxed as another
                    // numeric type; for example, an existing 5 and an incoming 3 leave 5 stored.
                    long existingValue = System.Convert.ToInt64(this[safeKey]);
                    long newValue = System.Convert.ToInt64(currentValue);
                    this.Set(safeKey, System.Math.Max(existingValue, newValue));
                }
                else if (currentType == typeof(int))
                {
                    int existingValue = System.Convert.ToInt32(this[safeKey]);
                    // Only the existing value goes through Convert; the incoming value is known to
                    // be an int from the type check.
                    this.Set(safeKey, System.Math.Max(existingValue, (int)currentValue));
                }
                else if (currentType == typeof(bool))
                {
                    bool boolVal = (bool)currentValue;
                    this.Set(safeKey, boolVal);
                }
                else if (currentType == typeof(float))
                {
                    // The existing value is unboxed directly, so it must already be a float;
                    // otherwise the cast throws and the catch below leaves the entry unchanged.
                    float existingValue = (float)this[safeKey];
                    float newValue = (float)currentValue;
                    this.Set(safeKey, Mathf.Max(existingValue, newValue));
                }
                else if (currentType == typeof(double))
                {
                    double existingValue = System.Convert.ToDouble(this[safeKey]);
                    double newValue = System.Convert.ToDouble(currentValue);
                    this.Set(safeKey, System.Math.Max(existingValue, newValue));
                }
                else if (currentType == typeof(string))
                {
                    // Booleans, strings and lists take the incoming value outright; only the
                    // numeric branches keep the maximum.
                    string stringIn = (string)currentValue;
                    this.Set(safeKey, stringIn);
                }
                else if (currentValue is System.Collections.IList)
                {
                    System.Collections.IList endValue = currentValue as System.Collections.IList;
                    this.Set(safeKey, endValue);
                }
                else if (currentValue is System.Collections.IDictionary)
                {
                    var dictionaryValue = currentValue as System.Collections.IDictionary;
                    var innerData = this.GetNested(safeKey);
                    if (innerData != null)
                    {
                        // Nested dictionaries follow the same keep-the-larger rule recursively.
                        innerData.OverWriteIfEmpty(dictionaryValue);
                    }
                    else
                    {
                        this.Set(safeKey, dictionaryValue);
                    }
                }
                else
                {
                    Debug.LogWarning("No support for merging type " + currentType + " from value " + currentValue + " in profile dictionary.");
                }
            }
            catch (System.Exception e)
            {
            }
        }
    }

    /// <summary>
    /// Which Get overload runs depends on the static type of def, so Get(key, 0) reads an int,
    /// Get(key, 0L) a long and Get(key, 0.0f) a float.
    /// </summary>
    public string Get(string key, string def = "")
    {
        if (this.ContainsKey(key))
        {
            // The as cast yields null rather than def when the stored value is not a string.
            return this[key] as string;
        }
        else
        {
            return def;
        }
    }

    public long Get(string key, long def = 0)
    {
        try
        {
            if (this.ContainsKey(key))
            {
                // Convert.ToInt64 also accepts other numeric types and numeric strings, so "42"
                // reads as 42; a failed conversion is logged and def is returned.
                return System.Convert.ToInt64(this[key]);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("Could not read long");
        }
        return def;
    }

    public int Get(string key, int def = 0)
    {
        try
        {
            if (this.ContainsKey(key))
            {
                // Same as the long overload but narrowed to int; a value outside int's range
                // throws inside the try block and def is returned.
                return System.Convert.ToInt32(this[key]);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("Could not read long");
        }
        return def;
    }

    public bool Get(string key, bool def = default(bool))
    {
        if (this.ContainsKey(key))
        {
            // The unboxing cast throws when the stored value is not a bool; nothing here catches
            // it.
            return (bool)this[key];
        }
        else
        {
            return def;
        }
    }


    public float Get(string key, float def = 0.0f)
    {
        if (this.ContainsKey(key))
        {
            // The invariant culture makes a stored string such as "1.5" parse the same way
            // regardless of the device's locale settings.
            def = System.Convert.ToSingle(this[key], System.Globalization.CultureInfo.InvariantCulture);
        }
        return def;
    }


    public double Get(string key, double def = 0.0)
    {
        if (this.ContainsKey(key))
        {
            // Only long, float and double values are read; an int or a string stored under the key
            // returns def. A long is read through the long overload, so its result is widened to
            // double.
            if (System.Object.ReferenceEquals(this[key].GetType(), typeof(long)))
            {
                return this.Get(key, (long)def);
            }
            if (System.Object.ReferenceEquals(this[key].GetType(), typeof(float)))
            {
                return this.Get(key, (float)def);
            }
            if (System.Object.ReferenceEquals(this[key].GetType(), typeof(double)))
            {
                double dblToReturn = (double)this[key];
                return dblToReturn;
            }
        }
        return def;
    }


    /// <summary>
    /// Checks whether the dictionary contains value with key of specific type.
    /// </summary>
    /// <returns><c>true</c>, if of type was qived, <c>false</c> otherwise.</returns>
    /// <param name="key">Key.</param>
    /// <param name="t">The type of object to look for.</param>
    public bool IsOfType(string key, System.Type t)
    {
        if (this.ContainsKey(key))
        {
            var currentValue = this[key];
            // The match is exact, so a boxed int does not count as typeof(long), and a derived
            // type does not match its base type.
            var currentType = currentValue.GetType();
            return System.Object.ReferenceEquals(t, currentType);
        }
        return false;
    }

    /// <summary>
    /// Gets the nested value that is also a PlayerProfileDictionary. 
    /// There has been plent of problems with this as the inner data type seems to be changed (not IDictionary but List<object>)
    /// due to no apparent reason. That is why this method is used... 
    /// </summary>
    /// <returns>The nested dictionary.</returns>
    /// <param name="key">The key.</param>
    public PlayerProfileDictionary GetNested(string key)
    {
        // An absent key gets a new empty child stored under it, so calling this method adds the
        // entry as a side effect.
        if (this.ContainsKey(key))
        {
            var type = this[key].GetType();
            // A value that is already a PlayerProfileDictionary is returned as is; anything else
            // is converted in place or rejected.
            if (!System.Object.ReferenceEquals(type, typeof(PlayerProfileDictionary)))
            {
                System.Collections.IDictionary halfSureDict = this[key] as System.Collections.IDictionary;
                if (halfSureDict != null)
                {
                    // The raw dictionary is replaced by a converted copy, so later reads and
                    // writes go through the stored PlayerProfileDictionary, not the original
                    // object.
                    this[key] = new PlayerProfileDictionary(halfSureDict);
                }
                else if (this[key] is System.Collections.IList)
                {
                    System.Collections.IList halfsure = this[key] as System.Collections.IList;
                    // An empty list is treated as an empty nested dictionary and replaced by one,
                    // while a non-empty list returns null and is left untouched.
                    if ((halfsure != null) && (halfsure.Count == 0))
                    {
                        this[key] = new PlayerProfileDictionary();                        
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }
        else
        {
            this[key] = new PlayerProfileDictionary();
        }
        var nestedDictionary = (PlayerProfileDictionary)this[key];
        // The flag is copied on every call, so a child created or converted here raises
        // ProfileDirty exactly when its parent does.
        nestedDictionary.PartOfUserProfile = this.PartOfUserProfile;
        return nestedDictionary;
    }

    /// <summary>
    /// Gets the nested value that is also a List that can contain any serializable objects as long as profile manager data conversions support the used types.
    /// </summary>
    /// <returns>The nested list.</returns>
    /// <param name="key">The key.</param>
    public System.Collections.IList GetNestedList(string key)
    {
        if (this.ContainsKey(key))
        {
            // GetType returns a concrete class, which is never the interface type itself, so every
            // stored value goes through the as-cast below.
            if (!System.Object.ReferenceEquals(this[key].GetType(), typeof(System.Collections.IList)))
            {
                System.Collections.IList halfSure = this[key] as System.Collections.IList;
                // A list is written back under the same key, and a value that is not an IList
                // returns null without being changed.
                if (halfSure != null)
                {
                    this[key] = halfSure;
                }
                else
                {
                    return null;
                }
            }
        }
        else
        {
            // An absent key gets an empty ArrayList stored under it, so callers can add items to
            // the returned list directly; this does not raise ProfileDirty.
            this[key] = new System.Collections.ArrayList();
        }
        return (System.Collections.IList)this[key];
    }
}
