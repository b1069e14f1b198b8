// Stand-in for Zenject's PlaceholderFactory<TParam1, TValue>: Create(p) makes a TValue, p handed to its injection.
using System.Collections.Generic;

namespace Zenject
{
    public class PlaceholderFactory<TParam1, TValue> : PlaceholderFactoryBase<TValue>, IFactory<TParam1, TValue>
    {
        public virtual TValue Create(TParam1 param)
        {
            return CreateInternal(new List<object> { param });
        }
    }
}
