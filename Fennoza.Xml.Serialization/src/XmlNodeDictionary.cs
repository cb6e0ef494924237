/*
 * Holds values keyed by XML qualified name (local name plus namespace); XmlObject uses it for
 * attributes and child elements. Every member forwards to one private Dictionary. The string-pair
 * overloads build an XmlQualifiedName and call the key-based member. Unbox adds typed reads that
 * return a fallback when the key is missing. Binary serialization stores and restores the inner
 * Dictionary as a single value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Xml;

namespace Fennoza.Xml.Serialization
{
    [Serializable]
    public sealed class XmlNodeDictionary : IDictionary<XmlQualifiedName, object>, ISerializable
    {
        private const int _defaultCapacity = 8;
        /// <summary>
        /// XmlQualifiedName compares local name and namespace together, so ("id", "") and ("id",
        /// "urn:x") are separate keys.
        /// </summary>
        private Dictionary<XmlQualifiedName, object> _items;

        public XmlNodeDictionary() : this(_defaultCapacity) { }

        public XmlNodeDictionary(int capacity)
        {
            this._items = new Dictionary<XmlQualifiedName, object>(capacity);
        }


        /// <summary>
        /// Builds a fresh key on every call. Get throws KeyNotFoundException for a missing name;
        /// set adds a new entry or overwrites an existing one.
        /// </summary>
        public object this[String localName, String ns]
        {
            get { return this._items[new XmlQualifiedName(localName, ns)]; }
            set { this._items[new XmlQualifiedName(localName, ns)] = value; }
        }

        /// <summary>
        /// Throws ArgumentException if the name is already present, through Dictionary.Add.
        /// </summary>
        public void Add(String localName, String ns, Object value)
        {
            Add(new XmlQualifiedName(localName, ns), value);
        }

        public Boolean Remove(String localName, String ns)
        {
            return Remove(new XmlQualifiedName(localName, ns));
        }

        public Boolean ContainsKey(String localName, String ns)
        {
            return ContainsKey(new XmlQualifiedName(localName, ns));
        }


        public T Unbox<T>(string localName, string ns)
        {
            return Unbox(new XmlQualifiedName(localName, ns), default(T));
        }

        public T Unbox<T>(string localName, string ns, T fallback)
        {
            return Unbox(new XmlQualifiedName(localName, ns), fallback);
        }

        public T Unbox<T>(XmlQualifiedName key)
        {
            return Unbox(key, default(T));
        }

        public T Unbox<T>(XmlQualifiedName key, T fallback)
        {
            // A missing key returns the fallback; a present value is cast directly. A value of
            // another type throws InvalidCastException, and a stored null with a value-type T
            // throws NullReferenceException. For example, a key holding a boxed 3 with T = int
            // gives 3, and an absent key with fallback -1 gives -1.
            return this._items.ContainsKey(key) ? (T) this._items[key] : fallback;
        }

        #region IDictionary<XmlQualifiedName,Object> Members

        public Object this[XmlQualifiedName key]
        {
            get { return this._items[key]; }
            set { this._items[key] = value; }
        }

        /// <summary>
        /// Both are live views of the inner dictionary, not snapshots.
        /// </summary>
        public ICollection<XmlQualifiedName> Keys { get { return this._items.Keys; } }
        public ICollection<Object> Values { get { return this._items.Values; } }

        public void Add(XmlQualifiedName key, Object value)
        {
            this._items.Add(key, value);
        }

        public bool Remove(XmlQualifiedName key)
        {
            return this._items.Remove(key);
        }

        public bool ContainsKey(XmlQualifiedName key)
        {
            return this._items.ContainsKey(key);
        }

        public bool TryGetValue(XmlQualifiedName key, out Object value)
        {
            return this._items.TryGetValue(key, out value);
        }

        #endregion


        #region ICollection<KeyValuePair<XmlQualifiedName,Object>> Members

        public int Count { get { return this._items.Count; } }

        bool ICollection<KeyValuePair<XmlQualifiedName, Object>>.IsReadOnly { get { return false; } }

        public void Add(KeyValuePair<XmlQualifiedName, Object> item)
        {
            this._items.Add(item.Key, item.Value);
        }

        public bool Remove(KeyValuePair<XmlQualifiedName, Object> item)
        {
            // == on object is reference equality. A stored boxed 5 will not match a pair carrying
            // a separately boxed 5, so this returns false and keeps the entry.
            return this._items.ContainsKey(item.Key) && this._items[item.Key] == item.Value && this._items.Remove(item.Key);
        }

        public void Clear() { this._items.Clear(); }

        public bool Contains(KeyValuePair<XmlQualifiedName, Object> item)
        {
            return this._items.ContainsKey(item.Key) && this._items[item.Key] == item.Value;
        }

        /// <summary>
        /// Does no bounds checks: the array needs room for Count entries starting at arrayIndex.
        /// Order follows the inner Dictionary's enumeration.
        /// </summary>
        public void CopyTo(KeyValuePair<XmlQualifiedName, Object>[] array, Int32 arrayIndex)
        {
            Dictionary<XmlQualifiedName, Object>.Enumerator de = this._items.GetEnumerator();
            while (de.MoveNext())
            {
                array[arrayIndex++] = de.Current;
            }
        }

        #endregion


        #region IEnumerable<KeyValuePair<XmlQualifiedName,Object>> Members

        public IEnumerator<KeyValuePair<XmlQualifiedName, Object>> GetEnumerator()
        {
            return this._items.GetEnumerator();
        }

        #endregion


        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this._items.GetEnumerator();
        }

        #endregion


        #region ISerializable Members

        /// <summary>
        /// Rebuilds from the single "_items" entry written by GetObjectData; the original capacity
        /// is not restored.
        /// </summary>
        public XmlNodeDictionary(SerializationInfo info, StreamingContext context)
        {
            this._items = (Dictionary<XmlQualifiedName, Object>)info.GetValue("_items", typeof(Dictionary<XmlQualifiedName, Object>));
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Stores the inner Dictionary as one value, so every key and value must itself be
            // serializable by the formatter.
            info.AddValue("_items", this._items);
        }

        #endregion
    }
}
