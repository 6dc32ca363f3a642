/*
 * Static lookups over WPF element trees. FindAncestor climbs upward, preferring the logical parent
 * and falling back to the visual parent. FindUniqueUIElementByName scans a panel's direct children
 * by name pattern. The two FindUIElementBy searches walk the direct visual children of a root;
 * when a child is exactly an ItemsControl, they hand off to the matching FindUIElementItemsControl
 * helper, which looks in each item's template for an element named "Canvas". A match is decided by
 * reference: the element's DataContext is the given object, or it is an ItemViewModelBase whose
 * GetModel() returns the given model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TouchDesigner.Helper
{
    public static class MyLogicalTreeHelper
    {
        /// <summary>
        /// Starts from the argument's parent, never the argument itself. It recurses until it finds
        /// an ancestor of type T or a subclass, and returns null once no parent is left.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject dependencyObject)
           where T : DependencyObject
        {
            DependencyObject parent = null;

            if (dependencyObject is FrameworkElement)
                parent = (dependencyObject as FrameworkElement).Parent;

            // This is the fallback when there is no logical parent. VisualTreeHelper.GetParent
            // throws if the object is not a Visual or Visual3D.
            if (parent == null)
                parent = VisualTreeHelper.GetParent(dependencyObject);

            if (parent == null)
                return null;

            return parent is T ? parent as T : FindAncestor<T>(parent);
        }

        public enum StringFilterMode
        {
            Normal,
            StartsWith,
            EndsWith
        }

        /// <summary>
        /// Searches only the root's direct children and returns the first one, in child order,
        /// whose Name matches any filter under the chosen mode. It returns default(T) when none
        /// matches and does not check that the match is unique. Example: with filters {"Ok"} and
        /// EndsWith, a child named "btnOk" is returned.
        /// </summary>
        public static T FindUniqueUIElementByName<T>(Panel root, string[] filterNames, StringFilterMode filterMode)
        {
            T uiElement = default(T);
            FrameworkElement fElement = null;
            bool found = false;

            if (root == null)
            {
                throw new ArgumentNullException("Root element");
            }

            if (filterNames == null || filterNames.Length == 0)
            {
                throw new ArgumentNullException("Filter names");
            }

            IEnumerable<T> children = root.Children.OfType<T>();
            if (children != null)
            {
                foreach (T child in children)
                {
                    // T must be a FrameworkElement type; otherwise fElement is null and reading
                    // Name throws. Unnamed children can never match.
                    fElement = child as FrameworkElement;
                    if (!string.IsNullOrEmpty(fElement.Name))
                    {
                        foreach (string filterName in filterNames)
                        {

                            // Comparisons are case-sensitive. found is never reset, but the first
                            // match ends the outer loop below.
                            switch (filterMode)
                            {
                                case StringFilterMode.Normal:
                                    if (fElement.Name.Equals(filterName))
                                        found = true;
                                    break;

                                case StringFilterMode.StartsWith:
                                    if (fElement.Name.StartsWith(filterName))
                                        found = true;
                                    break;

                                case StringFilterMode.EndsWith:
                                    if (fElement.Name.EndsWith(filterName))
                                        found = true;
                                    break;
                            }
                        }

                        if (found) 
                        {
                            uiElement = child;
                            break;
                        }
                    }
                }
            }
            return uiElement;
        }

        /// <summary>
        /// Walks the items in order and returns the first element named "Canvas" in an item's
        /// template whose runtime type is exactly T and whose DataContext is the very same object
        /// as dataContext. It returns null when there is no such element.
        /// </summary>
        public static DependencyObject FindUIElementItemsControlDataContext<T>(ItemsControl itemsControl, object dataContext)
            where T : class
        {
            DependencyObject uiElement = null;
            FrameworkElement fElement = null;

            for (int j = 0; j < itemsControl.Items.Count; j++)
            {
                // ContainerFromItem returns null for items whose containers have not been
                // generated yet, for example under virtualization. Those items are skipped, as are
                // containers without a ContentTemplate. The cast assumes the ItemsControl
                // generates ContentPresenter containers.
                ContentPresenter container = (ContentPresenter)itemsControl.ItemContainerGenerator.ContainerFromItem(itemsControl.Items[j]);
                if (container == null || container.ContentTemplate == null)
                    continue;

                UIElement item;
                try
                {
                    // FindName throws InvalidOperationException when the template has not been
                    // applied to this container, and that item is then skipped.
                    item = container.ContentTemplate.FindName("Canvas", container) as UIElement;
                }
                catch (InvalidOperationException)
                {
                    continue;
                }

                if (item != null && item.GetType() == typeof(T))
                {
                    fElement = item as FrameworkElement;

                    // == on object compares references, so an equal but distinct data object does
                    // not match.
                    if (fElement != null && fElement.DataContext != null
                         && fElement.DataContext == dataContext)
                    {
                        uiElement = fElement;
                        break;
                    }
                    else if (uiElement != null)
                        break;
                }
            }

            return uiElement;
        }

        /// <summary>
        /// Checks only the root's direct visual children and does not descend further. A direct
        /// child of exact type T with the same DataContext ends the search. A match found through
        /// an ItemsControl child is kept, but the loop continues, so a later match can replace it.
        /// </summary>
        public static DependencyObject FindUIElementByDataContext<T>(DependencyObject root, object dataContext)
            where T : class
        {
            DependencyObject uiElement = null;
            FrameworkElement fElement = null;
            DependencyObject uiObject = null;

            if (root == null)
            {
                throw new ArgumentNullException("Root element");
            }

            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; i++)
            {
                fElement = null;
                uiObject = VisualTreeHelper.GetChild(root, i);

                // This is an exact type test: subclasses such as ListBox are treated as ordinary
                // children and are not searched as item hosts.
                if (uiObject.GetType() == typeof(ItemsControl))
                {
                    ItemsControl itemsControl = uiObject as ItemsControl;
                    uiObject = FindUIElementItemsControlDataContext<T>(itemsControl, dataContext);
                    if (uiObject != null)
                        uiElement = uiObject;
                }
                else {
                    if (uiObject.GetType() == typeof(T))
                    {
                        fElement = uiObject as FrameworkElement;
                    }

                    if (fElement != null && fElement.DataContext != null
                         && fElement.DataContext == dataContext)
                    {
                        uiElement = fElement;
                        break;
                    }
                }
            }
            return uiElement;
        }

        /// <summary>
        /// Does the same walk as FindUIElementItemsControlDataContext, but matches on the model
        /// behind an ItemViewModelBase DataContext.
        /// </summary>
        public static DependencyObject FindUIElementItemsControlModel<T>(ItemsControl itemsControl, Models.TouchPageItem modelItem)
            where T : class
        {
            DependencyObject uiElement = null;
            FrameworkElement fElement = null;
            Controls.ViewModels.ItemViewModelBase viewModel= null;

            for (int j = 0; j < itemsControl.Items.Count; j++)
            {
                ContentPresenter container = (ContentPresenter)itemsControl.ItemContainerGenerator.ContainerFromItem(itemsControl.Items[j]);
                object uio = null;

                try
                {
                    // A null container or template, or any exception here, aborts the whole search
                    // and returns null. The DataContext variant skips the item instead.
                    uio = container.ContentTemplate.FindName("Canvas", container);
                }
                catch (Exception)
                {
                    return null;
                }
                var item = uio as UIElement;

                if (item != null && item.GetType() == typeof(T))
                {
                    fElement = item as FrameworkElement;
                    if (fElement != null && fElement.DataContext != null)
                    {
                        viewModel = fElement.DataContext as Controls.ViewModels.ItemViewModelBase;
                        
                        // Casting both sides to object forces a reference comparison and bypasses
                        // any == overload on the model or view-model types.
                        if (viewModel != null && (object)viewModel.GetModel() == (object)modelItem)
                        {
                            uiElement = fElement;
                            break;
                        }
                        
                    }
                    else if (uiElement != null)
                        break;
                }
            }

            return uiElement;
        }

        /// <summary>
        /// Follows the same structure and result rules as FindUIElementByDataContext, but both
        /// arguments are required.
        /// </summary>
        public static DependencyObject FindUIElementByModel<T>(DependencyObject root, Models.TouchPageItem item)
            where T : class
        {
            DependencyObject uiElement = null;
            FrameworkElement fElement = null;
            DependencyObject uiObject = null;
            Controls.ViewModels.ItemViewModelBase viewModel = null;

            if (root == null)
            {
                throw new ArgumentNullException("Root element");
            }

            if (item == null)
            {
                throw new ArgumentNullException("Data context");
            }

            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; i++)
            {
                fElement = null;
                uiObject = VisualTreeHelper.GetChild(root, i);

                if (uiObject.GetType() == typeof(ItemsControl))
                {
                    ItemsControl itemsControl = uiObject as ItemsControl;
                    uiObject = FindUIElementItemsControlModel<T>(itemsControl, item);
                    if (uiObject != null)
                        uiElement = uiObject;
                }
                else
                {
                    if (uiObject.GetType() == typeof(T))
                    {
                        fElement = uiObject as FrameworkElement;
                    }

                    // Direct children whose DataContext is not an ItemViewModelBase are passed
                    // over without error.
                    if (fElement != null && fElement.DataContext != null)
                    {
                        viewModel = fElement.DataContext as Controls.ViewModels.ItemViewModelBase;
                        if (viewModel != null && (object)viewModel.GetModel() == (object)item)
                        {
                            uiElement = fElement;
                            break;
                        }
                    }
                }
            }
            return uiElement;
        }
    }
}
