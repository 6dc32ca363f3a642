/*
 * Entry point for XAML bindings. The instance registered as the application resource "Locator"
 * hands out view models, and each property creates a new one on every access.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace TouchDesigner.ViewModels
{
    /// <summary>
    /// This class contains references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    internal class ViewModelLocator : IDisposable
    {
        /// <summary>
        /// Serves only as the target for the design-mode query.
        /// </summary>
        DependencyObject dummy = new DependencyObject();

        public class Circle : DependencyObject
        {

        }

        public ViewModelLocator()
        {
        }

        public static ViewModelLocator Instance
        {
            get
            {
                // Null when no resource named Locator exists or it has another type.
                object locator = Application.Current.Resources["Locator"];
                return locator as ViewModelLocator;
            }
        }

        /// <summary>
        /// Each read builds a fresh ProjectViewModel, so two bindings to this property get separate
        /// instances.
        /// </summary>
        public ProjectViewModel ProjectViewModel
        {
            get
            {
                this.IsInDesignMode();
                return new ProjectViewModel();
            }
        }

        public TouchPageCollectionViewModel TouchPageCollectionViewModel
        {
            get
            {
                    return new TouchPageCollectionViewModel();
            }
        }

        public TouchPageViewModel StaticBackgroundViewModel
        {
            get
            {
                    return new TouchPageViewModel();
            }
        }

        public TouchLayoutViewModel TouchLayoutViewModel
        {
            get
            {
                return new TouchLayoutViewModel();
            }
        }

        private Boolean IsInDesignMode()
        {
            return DesignerProperties.GetIsInDesignMode(dummy);
        }

        public void Dispose()
        {
        }
    }
}
