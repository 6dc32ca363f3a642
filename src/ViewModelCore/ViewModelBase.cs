using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace TouchDesigner.ViewModelCore
{
    /// <summary>
    /// ObservableObject with the modified flag of IViewModel and per-property errors, which WPF
    /// bindings read through IDataErrorInfo after each update. An error stays until RemoveError
    /// clears it.
    /// </summary>
    [Serializable]
    public class ViewModelBase : ObservableObject, IViewModel, IDataErrorInfo
    {
        private bool isModified;
        private bool isLoading;
        private readonly Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, List<string>> warnings = new Dictionary<string, List<string>>();

        [XmlIgnore]
        public bool IsModified { get => isModified; set => isModified = value; }

        [XmlIgnore]
        public bool IsLoading { get => isLoading; set => isLoading = value; }

        public string InstanceTypeName => GetType().Name;

        /// <summary>
        /// Any value that really changes marks the object modified, unless it is being loaded.
        /// </summary>
        protected override void OnValueChanged(string propertyName)
        {
            if (!IsLoading)
                IsModified = true;
        }

        /// <summary>
        /// Adds the text to the property's errors, or to its warnings when isWarning is set; the
        /// same text is kept once.
        /// </summary>
        public void AddError(string errorText, bool isWarning, string propertyName)
        {
            Dictionary<string, List<string>> target = isWarning ? warnings : errors;
            if (!target.TryGetValue(propertyName, out List<string> list))
                target[propertyName] = list = new List<string>();
            if (!list.Contains(errorText))
                list.Add(errorText);
        }

        /// <summary>
        /// A null errorText removes every error and warning of the property.
        /// </summary>
        public void RemoveError(string errorText, string propertyName)
        {
            foreach (Dictionary<string, List<string>> target in new[] { errors, warnings })
            {
                if (!target.TryGetValue(propertyName, out List<string> list))
                    continue;
                if (errorText != null)
                    list.Remove(errorText);
                if (errorText == null || list.Count == 0)
                    target.Remove(propertyName);
            }
        }

        public string Error => string.Join(Environment.NewLine, errors.Values.SelectMany(l => l));

        public string this[string columnName] =>
            errors.TryGetValue(columnName, out List<string> list) ? string.Join(Environment.NewLine, list) : null;
    }
}
