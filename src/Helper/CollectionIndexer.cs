using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace TouchDesigner.Helper
{
    /// <summary>
    /// Indexer for mp collection with notification support but without variable name in sync with index numbering.
    /// </summary>
    /// <typeparam name="T">mp types supported</typeparam>
    [Serializable]
    public class CollectionIndexer<T> : INotifyPropertyChanged
    {
        /// <summary>
        /// Excluded from binary serialization and, through XmlIgnore, from XML, so a deserialized
        /// instance reports false.
        /// </summary>
        [NonSerialized]
        private bool modified = false;

        /// <summary>
        /// Support modified status
        /// </summary>
        [XmlIgnore]
        public bool Modified
        {
            get { return this.modified; }
            set
            {
                this.modified = value;
            }
        }


        private string collectionName;
        /// <summary>
        /// Collection name for collection in parent context.
        /// </summary>
        public string CollectionName
        {
            get { return this.collectionName; }
            set
            {
                this.collectionName = value;
            }
        }

        private T[] arr;
        public T[] Arr
        {
            get { return this.arr; }
            set
            {
                this.arr = value;
            }
        }

        /// <summary>
        /// The event's backing field is not serialized, so subscribers are never written out with
        /// the collection.
        /// </summary>
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Prepetial count method for compatibility.
        /// </summary>
        public int Count()
        {
            int len = 0;
            if (Arr != null)
            {
                return Arr.Length;
            }

            return len;
        }

        /// <summary>
        /// Leaves Arr null. Count then returns 0 and the indexer throws.
        /// </summary>
        public CollectionIndexer()
        {
            // Needed for Binder
        }

        /// <summary>
        /// Base init: creating array with type T.
        /// </summary>
        public CollectionIndexer(string collectionName, int maxElements)
        {
            this.CollectionName = collectionName;
            this.Arr = new T[maxElements];
        }

        /// <summary>
        /// Extended init: the count of the property names list has to match maxElements.
        /// </summary>
        public CollectionIndexer(string collectionName, int maxElements, List<string> propertyNames)
        {
            // Throws ArgumentException when the counts differ. A null list throws before the count
            // is compared.
            if (maxElements != propertyNames.Count())
            {
                throw new ArgumentException("Missmatch of maxElements vs. propertyNames count - have to equal.");
            }
            this.CollectionName = collectionName;
            this.Arr = new T[maxElements];
        }

        /// <summary>
        /// An index outside 0..Count()-1 throws from the array access.
        /// </summary>
        public T this[int i]
        {
            get { return this.Arr[i]; }

            set
            {
                // Assigning a value equal by object.Equals is a no-op: Modified stays unchanged
                // and no notification is raised.
                if (object.Equals(this.Arr[i], value))
                {
                    return;
                }

                this.Arr[i] = value;
                this.Modified = true;

                string mName = null;
                if (String.IsNullOrEmpty(mName))
                {
                    mName = this.CollectionName;
                }

                // The notification carries the collection name, not the index. With no collection
                // name, Modified is still set but no event fires.
                if (!string.IsNullOrEmpty(mName))
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(mName));
                }
            }
        }

    } // Class
}
