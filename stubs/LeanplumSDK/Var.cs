// Stands in for the Leanplum SDK's Var (LeanplumSDK); plain stand-in, not rebuilt: defines variables
// that keep the defaults they are given.
using System.Collections.Generic;

namespace LeanplumSDK
{
    /// <summary>
    /// Each call makes a new variable and registers nothing. Leanplum registers the name so that
    /// values from its server can replace the default.
    /// </summary>
    public static class Var
    {
        public static Variable<bool> DefineBool(string name, bool defaultValue) { return new Variable<bool>(name, defaultValue); }
        public static Variable<string> DefineString(string name, string defaultValue) { return new Variable<string>(name, defaultValue); }
        public static Variable<int> DefineInt(string name, int defaultValue) { return new Variable<int>(name, defaultValue); }
        public static Variable<float> DefineFloat(string name, float defaultValue) { return new Variable<float>(name, defaultValue); }
        public static Variable<Dictionary<string, object>> DefineDictionaryObject(string name, Dictionary<string, object> defaultValue) { return new Variable<Dictionary<string, object>>(name, defaultValue); }
        public static Variable<Dictionary<string, string>> DefineDictionaryString(string name, Dictionary<string, string> defaultValue) { return new Variable<Dictionary<string, string>>(name, defaultValue); }
        public static Variable<List<string>> DefineListString(string name, List<string> defaultValue) { return new Variable<List<string>>(name, defaultValue); }
        public static Variable<List<object>> DefineListObject(string name, List<object> defaultValue) { return new Variable<List<object>>(name, defaultValue); }
    }
}
