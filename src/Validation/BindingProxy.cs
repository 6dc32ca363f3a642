using System.Windows;

namespace TouchDesigner.Validation
{
    /// <summary>
    /// A Freezable takes part in inheritance of the data context even inside resources, so bindings
    /// placed there can reach the view model through Data.
    /// </summary>
    public class BindingProxy : Freezable
    {
        #region Overrides of Freezable

        /// <summary>
        /// Freezable needs this so it can clone the object.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        #endregion

        public object Data
        {
            get { return (object)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        // Using a DependencyProperty to ensure Binding Context is Properly Preserved.
        // Also allows you to properly use this object within Visual Studios XAML/Bind Designer.
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new PropertyMetadata((PropertyChangedCallback)null));
    }
}
