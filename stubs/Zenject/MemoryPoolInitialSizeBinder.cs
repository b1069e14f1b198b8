// Stand-in for Zenject's MemoryPoolInitialSizeMaxSizeBinder<TItem>: the size settings of BindMemoryPool, then how
// each item is made (From…).
namespace Zenject
{
    public class MemoryPoolInitialSizeBinder<TItem> : FactoryFromBinder<TItem>
    {
        readonly MemoryPoolSettings settings;

        internal MemoryPoolInitialSizeBinder(DiContainer container, BindInfo itemInfo, MemoryPoolSettings settings) : base(container, itemInfo)
        {
            this.settings = settings;
        }

        /// <summary>Items made as soon as the pool is made.</summary>
        public MemoryPoolInitialSizeBinder<TItem> WithInitialSize(int size)
        {
            settings.InitialSize = size;
            return this;
        }

        /// <summary>Despawned items beyond this count are dropped.</summary>
        public MemoryPoolInitialSizeBinder<TItem> WithMaxSize(int size)
        {
            settings.MaxSize = size;
            return this;
        }

        /// <summary>An empty pool makes one more item per Spawn (the default).</summary>
        public MemoryPoolInitialSizeBinder<TItem> ExpandByOneAtATime()
        {
            settings.ExpandByDoubling = false;
            return this;
        }

        /// <summary>An empty pool doubles its item count.</summary>
        public MemoryPoolInitialSizeBinder<TItem> ExpandByDoubling()
        {
            settings.ExpandByDoubling = true;
            return this;
        }
    }
}
