/*
 * Keeps entities in one protected list that is the only data member, so a derived collection
 * serializes its items together with its own members. The read-only base gives count, indexed
 * access and enumeration over that list, and the editable subclass adds Add and Remove, which
 * change the same list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BrimeRia.App.Base.BE
{
    /// <summary>
    /// A collection of business entities; the items serialize with the collection's own members.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public abstract class BusinessEntitiesCollectionReadOnlyBase<T, IdType> : IEnumerable<T>
        where T : IBusinessEntityBase<IdType>
        where IdType : IComparable
    {
        /// <summary>
        /// Data contract deserialization skips constructors and initializers, so after it the list
        /// is whatever the stream held.
        /// </summary>
        [DataMember]
        protected List<T> Items { get; set; } = new List<T>();

        public int Count
        {
            get { return Items.Count; }
        }

        public T this[int index]
        {
            // Uses the list's indexer, which throws ArgumentOutOfRangeException below zero or at
            // Count and above.
            get { return Items[index]; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            // If Add or Remove changes the list during an enumeration, the next MoveNext throws
            // InvalidOperationException.
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A collection of business entities that callers fill.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public abstract class BusinessEntitiesCollectionEditableBase<T, IdType> : BusinessEntitiesCollectionReadOnlyBase<T, IdType>
        where T : IBusinessEntityBase<IdType>
        where IdType : IComparable
    {
        public void Add(T item)
        {
            // Appends without checking, so the same entity can be held twice.
            Items.Add(item);
        }

        public bool Remove(T item)
        {
            // Removes only the first item equal to the argument and returns false when there is
            // none.
            return Items.Remove(item);
        }
    }
}
