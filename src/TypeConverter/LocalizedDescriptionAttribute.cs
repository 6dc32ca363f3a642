/*
 * Gives a DescriptionAttribute whose text comes from a resource table, looked up by key each time
 * Description is read. A missing or blank entry shows the key wrapped as "[[key]]", for example
 * "[[Btn]]".
 */
using System;
using System.Text;
using System.ComponentModel;
using TouchDesigner.Properties;
using System.Resources;
using System.Windows;
using TouchDesigner.ViewModels;
using System.Windows.Resources;
using TouchDesigner.Helper;
using System.Diagnostics.CodeAnalysis;

namespace TouchDesigner.TypeConverter
{
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private readonly ResourceManager _resourceManager;
        private readonly string _resourceKey;

        public LocalizedDescriptionAttribute(string resourceKey, Type resourceType)
        {
            // The ResourceManager is built from resourceType, so the resource set it reads depends
            // on that type's name.
            _resourceManager = new ResourceManager(resourceType);
            _resourceKey = resourceKey;
        }

        public override string Description
        {
            get
            {
                // The lookup happens on every read, so GetString resolves the entry against the UI
                // culture current at that moment rather than at attribute construction.
                string displayName = _resourceManager.GetString(_resourceKey);
                if (String.IsNullOrWhiteSpace(displayName))
                {
                    return string.Format("[[{0}]]", _resourceKey);
                }

                return displayName;
            }
        }
    }
}
