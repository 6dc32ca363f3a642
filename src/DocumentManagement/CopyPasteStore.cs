/*
 * Holds one clipboard payload in memory: an object array, a source name and an optional
 * string-keyed property bag. Callers set Store and SrcName directly, attach extra values with
 * SetPropertValue and read them back with GetPropertValue. IsPasteData tests the payload's element
 * type, and Clear empties everything.
 */
using System;
using System.Collections.Generic;

namespace TouchDesigner.DocumentManagement
{
    class CopyPasteStore
    {
        private Object[] store;
        private String srcName;
        private Dictionary<string, Object> properties;

        public Object[] Store
        {
            get { return store; }
            set { store = value; }
        }

        public string SrcName
        {
            get { return srcName; }
            set { srcName = value; }
        }

        public Dictionary<string, object> Properties
        {
            get { return properties; }
        }

        /// <summary>
        /// Returns null for a null or empty key, when no property was set since construction or the
        /// last Clear, or when the key is absent. A stored null therefore looks the same as a
        /// missing key.
        /// </summary>
        public object GetPropertValue(string key)
        {
            object val = null;

            if (String.IsNullOrEmpty(key) || Properties == null)
                return null;
            else
            {
                if (Properties.TryGetValue(key, out val))
                    return val;
                return null;
            }
        }

        /// <summary>
        /// Creates the dictionary on first use and overwrites an existing key instead of rejecting
        /// it.
        /// </summary>
        public void SetPropertValue(String key, object value)
        {
            if (String.IsNullOrEmpty(key))
                throw new ArgumentNullException("SetPropertValue - key is not defined");
            if (Properties == null)
                properties = new Dictionary<string, object>();
            Properties[key] = value;
        }

        public void Clear()
        {
            SrcName = null;
            properties = null;
            Store = null;
        }

        /// <summary>
        /// Only the first element decides. Its type must equal the argument or derive from it, so
        /// an interface argument never matches, because IsSubclassOf ignores interfaces.
        /// </summary>
        public bool IsPasteData(Type type)
        {
            bool result = false;

            if (Store != null && Store.Length > 0 && Store[0] != null)
            {
                Type storeType = Store[0].GetType();
                if (storeType.Equals(type))
                    result = true;
                else if (storeType.IsSubclassOf(type))
                    result = true;
            }

            return result;
        }
    }
}
