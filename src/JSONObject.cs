/*
 * Wraps a string-keyed dictionary that MiniJSON parses from or serializes to JSON text, with
 * getters that fall back to defaults. The scalar getters read through GetValue, which turns
 * missing or null entries into an empty string, so failed parsing yields false or 0. Nested
 * objects come back as new wrappers around the same stored dictionaries.
 */
using System.Collections.Generic;
using MiniJSON_Min;

public class JSONObject : UnityEngine.Object
{
    public Dictionary<string, object> m_dict;

    public JSONObject()
    {
        m_dict = new Dictionary<string, object>();
    }

    public JSONObject(string json)
    {
        // The as cast leaves m_dict null when the parsed top level is not an object.
        m_dict = MiniJSON_Min.MiniJSON.Deserialize(json) as Dictionary<string, object>;
    }

    public JSONObject(Dictionary<string, object> dict)
    {
        m_dict = dict;
    }

    public object this[string key]
    {
        get { return m_dict[key]; }
        set { m_dict[key] = value; }
    }

    public string GetCommand()
    {
        return (string) m_dict["cmd"];
    }

    public string ToJson()
    {
        string s = MiniJSON_Min.MiniJSON.Serialize(m_dict);
        return s;
    }

    private object GetValue(string key)
    {
        object ret;
        if (m_dict.TryGetValue(key, out ret))
            return ret != null ? ret : string.Empty;
        return string.Empty;
    }

    public bool HasKey(string key)
    {
        object ret;
        if (m_dict.TryGetValue(key, out ret))
            return true;
        return false;
    }

    public Dictionary<string, object> GetDictionary(string key)
    {
        object ret;
        if (m_dict.TryGetValue(key, out ret))
            return (Dictionary<string, object>) ret;
        return new Dictionary<string, object>();
    }

    public JSONObject GetObject(string key)
    {
        return new JSONObject(GetDictionary(key));
    }

    public bool GetBool(string key)
    {
        bool ret;
        // Parsing the text form accepts both a stored bool and the string true, in any letter
        // case.
        if (bool.TryParse(GetValue(key).ToString(), out ret))
            return ret;
        return false;
    }

    public int GetInt(string key)
    {
        int ret;
        // A stored 4.5 prints as 4.5, which int parsing rejects, so the result is 0.
        if (int.TryParse(GetValue(key).ToString(), out ret))
            return ret;
        return 0;
    }

    public float GetFloat(string key)
    {
        float ret;
        if (float.TryParse(GetValue(key).ToString(), out ret))
            return ret;
        return 0;
    }

    public string GetString(string key)
    {
        return GetValue(key).ToString();
    }

    public object GetEnum(System.Type enumType, string key)
    {
        // A missing key gives an empty string, so 0 is returned instead of parsing.
        string s = (string) GetValue(key);
        if (s.Length > 0)
            return System.Enum.Parse(enumType, s);
        return 0;
    }

    public List<JSONObject> GetObjectList(string key)
    {
        object v;
        List<JSONObject> retList = new List<JSONObject>();
        if (m_dict.TryGetValue(key, out v))
        {
            foreach (var i in (List<object>) v)
            {
                retList.Add(new JSONObject((Dictionary<string, object>) i));
            }
        }

        return retList;
    }
}
