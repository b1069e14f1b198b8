using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    // Lets callers easily add new elements to item/itemelementname arrays that have a
    // XmlChoiceIdentifierAttribute in the classes that use them. Derived classes expose
    // their "Items" array and the matching "ItemsElementName" array through the abstract
    // properties below.
    //
    // This class relies on Linq.
    //
    public abstract class ItemHolder<T>
    {
        /// <summary>
        /// Kept out of serialization; the derived class's own arrays carry the data.
        /// </summary>
        [XmlIgnore]
        public abstract object[] Items { get; set; }

        [XmlIgnore]
        public abstract T[] ItemsElementName { get; set; }

        public void AddItem(T elementName, object item)
        {
            // This is the easiest way to add just one item (as opposed to calling the GetItemAdder inside of a using block).
            using (ItemAdder itemAdder = GetItemAdder())
            {
                itemAdder.Add(elementName, item);
            }
        }

        public ItemAdder GetItemAdder()
        {
            // Added items reach the holder only when this adder is disposed.
            return new ItemAdder(this);
        }

        public class ItemAdder : IDisposable
        {
            private readonly ItemHolder<T> holder;
            private List<object> items;                 // Will be appended to holder.Items when dispose is called.
            private List<T> names;                      // Will be appended to holder.ItemsElementName when dispose is called.
        
            public ItemAdder(ItemHolder<T> holder)
            {
                if (holder == null)
                {
                    throw new ArgumentException("ItemHolder<T> for adding new items can't be null.");
                }

                this.holder = holder;
                items = new List<object>();
                names = new List<T>();
            }

            public void Add(T elementName, object item)
            {
                // Items and names are always added together, so both lists keep equal counts.
                items.Add(item);
                names.Add(elementName);
            }

            public void Dispose()
            {
                if (items == null)
                {
                    return;     // This permits calling "Dispose" on this adder more than once.
                }

                // With nothing added, the holder's arrays are left untouched.
                if (items.Count > 0)
                {
                    // Both arrays are extended in the same step so that each item keeps the same
                    // index as its element name, which is how the choice identifier pairs them.
                    holder.Items = holder.Items.SafeConcat(items).ToArray();
                    holder.ItemsElementName = holder.ItemsElementName.SafeConcat(names).ToArray();
                }

                // Release the used memory.
                items = null;
                names = null;
            }
        }
    }
}
