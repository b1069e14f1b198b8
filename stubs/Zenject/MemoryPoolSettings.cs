// Part of the Zenject stand-in (Zenject's MemoryPoolSettings): initial size, growth and upper size of a pool.
namespace Zenject
{
    internal class MemoryPoolSettings
    {
        public int InitialSize;
        public int MaxSize = int.MaxValue;
        public bool ExpandByDoubling;
    }
}
