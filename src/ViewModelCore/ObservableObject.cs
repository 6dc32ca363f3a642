using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TouchDesigner.ViewModelCore
{
    /// <summary>
    /// Base of models and view models: a setter changes its field and tells the listeners. The
    /// event is not serialized, so models can be deep-cloned with their subscribers left behind.
    /// </summary>
    [Serializable]
    public class ObservableObject : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns false and raises nothing when the value equals the field.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnValueChanged(propertyName);
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected virtual void OnValueChanged(string propertyName)
        {
        }

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
