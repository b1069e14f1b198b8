// Stands in for the Leanplum SDK's Variable<T> (LeanplumSDK); plain stand-in, not rebuilt: a variable
// has the value the service's dashboard gives it (LeanplumCore.DashboardValue, the setting
// PRIVAREN_REMOTE_VARIABLES), else the default the game defined it with. A bool, int, float or string
// value is read as written (invariant culture), a dictionary or list as JSON; a value that does not
// read as the variable's type leaves the default (a warning says so).
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace LeanplumSDK
{
    public class Variable<T>
    {
        readonly T defaultValue;

        public Variable(string name, T defaultValue)
        {
            Name = name;
            this.defaultValue = defaultValue;
            value = defaultValue;
            string given;
            if (LeanplumCore.DashboardValue(name, out given))
            {
                try
                {
                    Type type = typeof(T);
                    value = type == typeof(bool) || type == typeof(int) || type == typeof(float) || type == typeof(string)
                        ? (T)Convert.ChangeType(given, type, CultureInfo.InvariantCulture)
                        : JsonConvert.DeserializeObject<T>(given);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning("Leanplum: the value \"" + given + "\" of " + name + " is no " + typeof(T).Name + " (" + e.Message + "); it keeps its default");
                }
            }
        }

        readonly T value;

        public string Name { get; private set; }
        public T Value { get { return value; } }

        public T GetDefaultValue()
        {
            return defaultValue;
        }
    }
}
