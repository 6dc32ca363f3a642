/*
 * A mutable key/value pair that raises PropertyChanged with "Key" or "Value" whenever the matching
 * setter runs, even if the new value equals the old one, so bindings can follow either half.
 */
using System;
using System.ComponentModel;

namespace TouchDesigner.Helper
{
    [Serializable]
    public sealed class ObservableKeyValuePair<TKey, TValue> : INotifyPropertyChanged
    {
        private TKey _key;
        public TKey Key
        {
            get { return _key; }
            set
            {
                _key = value;
                OnPropertyChanged("Key");
            }
        }
        private TValue _value;
        public TValue Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        public ObservableKeyValuePair()
        { }

        /// <summary>
        /// Assigns the fields directly, so constructing a pair raises no notifications.
        /// </summary>
        public ObservableKeyValuePair(TKey key, TValue value)
        {
            _key = key;
            _value = value;

        }

        /// <summary>
        /// Keeps subscribers out of binary serialization, so a deserialized copy starts with no
        /// handlers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
