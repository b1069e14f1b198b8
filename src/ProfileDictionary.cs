/*
 * Stores loosely typed values (numbers, bools, strings, lists and nested dictionaries) under
 * string keys, with typed setters, tolerant getters and two recursive merge routines. When
 * PartOfUserProfile is set, every setter and merge sets ProfileManager.ProfileDirty before
 * writing, but direct indexer writes do not. MergeIn and MergeInMax walk an incoming IDictionary
 * key by key, rewrite the keys and dispatch on each value's exact runtime type to the matching
 * setter. They recurse into nested dictionaries through GetD, which turns stored plain
 * dictionaries into ProfileDictionary instances and copies the parent's flag onto them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public class ProfileDictionary : Dictionary<string, object>
{

	/// <summary>
	/// Only this constructor sets PartOfUserProfile; a dictionary-built instance starts with it
	/// false until GetD copies a parent's flag onto it.
	/// </summary>
	public ProfileDictionary(bool part_of_user_profile = false)
	{
		PartOfUserProfile = part_of_user_profile;
	}

	/// <summary>
	/// Initializes a new instance of the
	/// <see cref="ProfileDictionary"/> class.
	/// </summary>
	/// <param name='dict'>
	/// Dict initializer.
	/// </param>
	public ProfileDictionary(System.Collections.IDictionary dict)
	{
		if (PartOfUserProfile)
		{
			ProfileManager.ProfileDirty = true;
		}
		MergeIn(dict);
	}
	/// <summary>
	/// When true, each Set*, MergeIn and MergeInMax call sets ProfileManager.ProfileDirty; the
	/// private setter lets GetD pass the flag on to child dictionaries.
	/// </summary>
	public bool PartOfUserProfile { get; private set; }

	#region Set value
	/// <summary>
	/// Sets a string value.
	/// </summary>
	public void SetString(string key, string value)
	{
		// The dirty flag is raised before the write whether or not the value changes; every setter
		// below follows the same pattern.
		if (PartOfUserProfile)
		{
			ProfileManager.ProfileDirty = true;
		}
		this[key] = value;
	}

	/// <summary>
	/// Sets an Int32 value.
	/// </summary>
	public void SetInt(string key, int value)
	{
		if (PartOfUserProfile)
		{
			ProfileManager.ProfileDirty = true;
		}
		this[key] = value;
	}

	public void SetLong(string key, long value)
	{
		if (PartOfUserProfile)
		{
			ProfileManager.ProfileDirty = true;
		}
		this[key] = value;
	}

	/// <summary>
	/// Sets a float value.
	/// </summary>
	public void SetFloat(string key, float value)
	{
		if (PartOfUserProfile)
		{
			ProfileManager.ProfileDirty = true;
		}
		this[key] = value;
	}

	public void SetDouble(string key, double value)
	{
		if (PartOfUserProfile)
		{
			ProfileManager.ProfileDirty = true;
		}
		this[key] = value;
	}

	/// <summary>
	/// Sets a bool value.
	/// </summary>
	public void SetBool(string key, bool value)
	{
		if (PartOfUserProfile)
		{
			ProfileManager.ProfileDirty = true;
		}
		this[key] = value;
	}

	public void SetDictionary(string key, System.Collections.IDictionary value)
	{
		if (PartOfUserProfile)
		{
			ProfileManager.ProfileDirty = true;
		}
		this[key] = value;
	}

	public void SetArray(string key, System.Collections.IList value)
	{
		if (PartOfUserProfile)
		{
			ProfileManager.ProfileDirty = true;
		}
		this[key] = value;
	}
    #endregion

	public void MergeIn(System.Collections.IDictionary dict)
	{
		if (PartOfUserProfile)
		{
			ProfileManager.ProfileDirty = true;
		}
		// A non-string key makes the (string) cast throw, and the empty catch below then skips
		// that key without logging.
		foreach (var key in dict.Keys)
		{
			try
			{
				// Empty keys and null values are skipped, so a merge can add or overwrite entries
				// but never remove one.
				if(((string)key) == string.Empty || dict[key] == null)
				   continue;

				// An incoming key "a.b" is stored as "a-b", so readers must look it up in the
				// dashed form.
				var theKey = ((string)key).Replace(".", "-");
				var incomingValue = dict[key];

                System.Type incomingType = incomingValue.GetType();
                
				// Only exact types match. Integers from Json.NET arrive as Int64, and an Int32 set
				// by SetInt is kept as an Int32.
				if (incomingType == (typeof(Int64)))
				{
					SetLong(theKey, (Int64)incomingValue);
				}
				else if (incomingType == (typeof(Int32)))
				{
					SetInt(theKey, (Int32)incomingValue);
				}
				else if (incomingType == (typeof(Boolean)))
				{
					SetBool(theKey, (Boolean)incomingValue);
				}
				else if (incomingType == (typeof(Single)))
				{
					SetFloat(theKey, (Single)incomingValue);
				}
				else if (incomingType == (typeof(Double)))
				{
					SetDouble(theKey, (Double)incomingValue);
				}
				else if (incomingType == (typeof(string)))
				{
					SetString(theKey, (string)incomingValue);
				}
				else if (incomingValue is System.Collections.IList)
				{
					SetArray(theKey, incomingValue as System.Collections.IList);
				}
				else if (incomingValue is System.Collections.IDictionary)
				{
					var incomingDictionary = incomingValue as System.Collections.IDictionary;
					// GetD creates an empty child when the key is missing, so a new nested
					// dictionary is merged into a fresh ProfileDictionary. GetD returns null only
					// when the existing value is neither a dictionary nor an empty list, and the
					// incoming dictionary then replaces it as is.
					if (GetD(theKey) != null)
					{
						// found entry of same type already
						GetD(theKey).MergeIn(incomingDictionary);
					}
					else
					{
						SetDictionary(theKey, incomingDictionary);
					}
				}
				else
				{
					// Any other type, such as a decimal or DateTime, is logged and left out of the
					// merge.
					UnityEngine.Debug.LogWarning("No support for merging type " + incomingType + " from value " + incomingValue + " in profile dictionary.");
				}
			}
			catch (Exception)
			{
			}
		}
	}

	/// <summary>
	/// Works like MergeIn, but for keys already present a numeric value keeps the larger of stored
	/// and incoming, while bools, strings and lists are overwritten and dictionaries recurse.
	/// Example: a stored Int64 3 merged with an incoming 7 becomes 7, and an incoming 2 leaves 3.
	/// </summary>
	public void MergeInMax(System.Collections.IDictionary dict)
	{
		if (PartOfUserProfile)
		{
			ProfileManager.ProfileDirty = true;
		}
		foreach (var key in dict.Keys)
		{
			try
			{
				if (((string)key) == string.Empty || dict[key] == null)
					continue;
				
				var theKey = ((string)key).Replace(".", "-");

				// A new key takes the incoming value unconverted, so a nested IDictionary stays
				// plain until GetD converts it on a later access.
				if (!this.ContainsKey(theKey))
				{
					// If no max, save current
					this[theKey] = dict[key];
				}
				else
				{
					var incomingValue = dict[key];

					System.Type incomingType = incomingValue.GetType();
					
					if (incomingType == (typeof(Int64)))
					{
						// Convert.ToInt64 accepts any stored numeric type, so a stored Int32 5
						// against an incoming Int64 9 is saved as Int64 9.
						var storedValue = Convert.ToInt64(this[theKey]);
						var incomingNumber = Convert.ToInt64(incomingValue);

						SetLong(theKey, Math.Max(storedValue, incomingNumber));
					}
					else if (incomingType == (typeof(Int32)))
					{
						SetInt(theKey, Math.Max(Convert.ToInt32(this[theKey]), (Int32)incomingValue));
					}
					else if (incomingType == (typeof(Boolean)))
					{
						SetBool(theKey, (Boolean)incomingValue);
					}
					else if (incomingType == (typeof(Single)))
					{
						// This branch unboxes the stored value directly, so it must already be a
						// Single; a stored Double or Int64 throws, and the catch leaves the key
						// unchanged.
						var storedValue = (Single)this[theKey];
						var incomingNumber = (Single)incomingValue;

						SetFloat(theKey, UnityEngine.Mathf.Max(storedValue, incomingNumber));
					}
					else if (incomingType == (typeof(Double)))
					{
						var storedValue = Convert.ToDouble(this[theKey]);
						var incomingNumber = Convert.ToDouble(incomingValue);

						SetDouble(theKey, Math.Max(storedValue, incomingNumber));
					}
					else if (incomingType == (typeof(string)))
					{
						SetString(theKey, (string)incomingValue);
					}
					else if (incomingValue is System.Collections.IList)
					{
						SetArray(theKey, incomingValue as System.Collections.IList);
					}
					else if (incomingValue is System.Collections.IDictionary)
					{
						var incomingDictionary = incomingValue as System.Collections.IDictionary;
						if (GetD(theKey) != null)
						{
							// found entry of same type already
							GetD(theKey).MergeInMax(incomingDictionary);
						}
						else
						{
							SetDictionary(theKey, incomingDictionary);
						}
					}
					else
					{
						UnityEngine.Debug.LogWarning("No support for merging type " + incomingType + " from value " + incomingValue + " in profile dictionary.");
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}

    #region Get value
	/// <summary>
	/// Gets the string.
	/// </summary>
	/// <returns>The string.</returns>
	/// <param name="key">Key.</param>
	/// <param name="defaultVal">Default value.</param>
	public string GetS(string key, string defaultVal = "")
	{
		// A present value that is not a string yields null, not defaultVal.
		if (ContainsKey(key))
		{
			return this[key] as string;
		}
		return defaultVal;
	}

	/// <summary>
	/// Gets the long.
	/// </summary>
	/// <returns>The long.</returns>
	/// <param name="key">Key.</param>
	/// <param name="defaultVal">Default value.</param>
	public long GetL(string key, long defaultVal = 0)
	{
		try
		{
			// Convert.ToInt64 turns a stored Double 2.6 into 3 and a string "42" into 42; a
			// conversion failure logs a warning and falls back to defaultVal.
			if (ContainsKey(key))
			{
				return Convert.ToInt64(this[key]);
			}
		}
		catch (Exception)
		{
			UnityEngine.Debug.LogWarning("Could not read long");
		}
		return defaultVal;
	}

	public int GetI(string key, int defaultVal = 0)
	{
		try
		{
			// Converts like GetL but to Int32, so a value outside the Int32 range lands in the
			// catch and returns defaultVal.
			if (ContainsKey(key))
			{
				return Convert.ToInt32(this[key]);
			}
		}
		catch (Exception)
		{
			UnityEngine.Debug.LogWarning("Could not read long");
		}
		return defaultVal;
	}
	
	
	/// <summary>
	/// Gets the bool.
	/// </summary>
	/// <returns>The bool.</returns>
	/// <param name="key">Key.</param>
	/// <param name="defaultVal">Default value.</param>
	public bool GetB(string key, bool defaultVal = false)
	{
		if (ContainsKey(key))
		{
			// The value is unboxed directly, so it must be a bool; any other type throws to the
			// caller because there is no catch here.
			return (bool)this[key];
		}
		return defaultVal;
	}

	/// <summary>
	/// Gets the float. 
	/// </summary>
	/// <returns>The float.</returns>
	/// <param name="key">Key.</param>
	/// <param name="defaultVal">Default value.</param>
	public float GetFloat(string key, float defaultVal = 0.0f)
	{
		if (ContainsKey(key))
		{
			// With the invariant culture a stored string "1.5" reads as 1.5 on any device locale;
			// there is no catch, so an unconvertible value throws.
			defaultVal = Convert.ToSingle(this[key], CultureInfo.InvariantCulture);
		}
		return defaultVal;
	}

	public double GetDouble(string key, double defaultVal = 0.0)
	{
		if (ContainsKey(key))
		{
			// Only exact Int64, Single and Double values are read; any other stored type, Int32
			// included, returns defaultVal.
			if (ReferenceEquals(this[key].GetType(),typeof(Int64)))
			{
				return GetL(key, (long)defaultVal);
			}
			else if (ReferenceEquals(this[key].GetType(), typeof(Single)))
			{
				return GetFloat(key, (float)defaultVal);
			}
			else if (ReferenceEquals(this[key].GetType(), typeof(Double)))
			{
				return (double)this[key];
			}
		}
		return defaultVal;
	}

	public bool HasValueOfType(string key, Type type)
	{
		if (ContainsKey(key))
		{
			Type foundType = this[key].GetType();
			// The types must match exactly, so asking for typeof(int) on a stored Int64 returns
			// false.
			return ReferenceEquals (type, foundType);
		}
		return false;
	}

	/// <summary>
	/// Gets the dictionary stored under the key, creating it if missing.
	/// </summary>
	/// <returns>The dictionary, or null if the value is not a dictionary.</returns>
	/// <param name="key">Key.</param>
	public ProfileDictionary GetD(string key)
	{
		// A missing key gets a new empty ProfileDictionary stored at once, so GetD changes this
		// dictionary even when it only reads, and it does so without raising the dirty flag.
		if(ContainsKey(key))
		{
			Type storedType = this[key].GetType();
			if(!ReferenceEquals(storedType, typeof(ProfileDictionary)))
			{
				var storedDictionary = this[key] as System.Collections.IDictionary;
				if(storedDictionary != null)
				{
					// The plain dictionary is replaced in place by a ProfileDictionary copy built
					// through MergeIn, so later calls return the same instance and edits made
					// through it persist.
					this[key] = new ProfileDictionary(storedDictionary);
				}
				else if(this[key] is System.Collections.IList)
				// Json.NET workaround: Writes an empty list instead of an empty dictionary.
				{
				    var storedList = this[key] as System.Collections.IList;
				    if (storedList != null && storedList.Count == 0)
				    {
				        this[key] = new ProfileDictionary();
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
			this[key] = new ProfileDictionary();
		}
		ProfileDictionary returnDict = (ProfileDictionary)this[key];
		// The flag is reassigned on each call, so a child always matches its parent's
		// PartOfUserProfile.
		returnDict.PartOfUserProfile = PartOfUserProfile;
		return returnDict;
	}



	/// <summary>
	/// Gets the list stored under the key, creating it if missing.
	/// </summary>
	/// <returns>The list, or null if the value is not a list.</returns>
	/// <param name="key">Key.</param>
	public System.Collections.IList GetA(string key)
	{
		// A missing key gets a new empty ArrayList stored; a present value that is not an IList
		// returns null and is left untouched.
		if(ContainsKey(key))
		{
			var t = this[key].GetType();
			if(!ReferenceEquals(t, typeof(System.Collections.IList)))
			{
				var a = this[key] as System.Collections.IList;
				if(a != null)
				{
					this[key] = a;
				}
				else
				{
					return null;
				}
			}
		}
		else
		{
			this[key] = new System.Collections.ArrayList();
		}
		return (System.Collections.IList)this[key];
	}

    #endregion
}
