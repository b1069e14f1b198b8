// Stand-in for Zenject's PlaceholderFactory<TValue>: Create() makes a TValue as its BindFactory binding says.
using System.Collections.Generic;

namespace Zenject
{
    public class PlaceholderFactory<TValue> : PlaceholderFactoryBase<TValue>, IFactory<TValue>
    {
        public virtual TValue Create()
        {
            return CreateInternal(new List<object>());
        }
    }
}
