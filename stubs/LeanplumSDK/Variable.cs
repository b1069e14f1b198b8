// Stands in for the Leanplum SDK's Variable<T> (LeanplumSDK); plain stand-in, not rebuilt: a variable
// always has the default value the game defined it with (there is no Leanplum server here).
namespace LeanplumSDK
{
    public class Variable<T>
    {
        readonly T defaultValue;

        public Variable(string name, T defaultValue)
        {
            Name = name;
            this.defaultValue = defaultValue;
        }

        public string Name { get; private set; }
        public T Value { get { return defaultValue; } }

        public T GetDefaultValue()
        {
            return defaultValue;
        }
    }
}
