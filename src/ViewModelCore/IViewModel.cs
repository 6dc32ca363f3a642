/*
 * A view-model contract that adds modified and loading flags and a type name to property-change
 * notification.
 */
using System.ComponentModel;

namespace TouchDesigner.ViewModelCore
{
    public interface IViewModel : INotifyPropertyChanged
    {
        bool IsModified { get; set; }
        bool IsLoading { get; set; }
        string InstanceTypeName { get; }
    }
}
