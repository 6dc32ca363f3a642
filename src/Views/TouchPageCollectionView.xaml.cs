/*
 * The code-behind for the page list. It deletes pages after an OK/Cancel confirmation naming the
 * page. Deletion is reached either through the DataGrid's Delete command or through a "DeletePage"
 * command raised by the view model's CommandHandler event. Both paths end in
 * TouchPageCollectionViewModel.DeletePage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TouchDesigner.Helper;
using TouchDesigner.Models;
using TouchDesigner.ViewModels;

namespace TouchDesigner.Views
{
    /// <summary>
    /// Interaction logic for TouchPageCollectionView.xaml
    /// </summary>
    public partial class TouchPageCollectionView
    {
        public TouchPageCollectionView()
        {
            InitializeComponent();

            // DataContext must already be a TouchPageCollectionViewModel after InitializeComponent
            // for this subscription.
            TouchPageCollectionViewModel vm= this.DataContext as TouchPageCollectionViewModel;
            vm.CommandHandler += HandleCommand;
        }


        /// <summary>
        /// Shows the formatted confirmation with the page name; only OK returns true.
        /// </summary>
        bool ConfirmDeletePageOperation(PageContainer item)
        {
            bool result = false;
            string title = TouchDesigner.Properties.Resources.str_Loschen_Bestatigen_Title;
            string strMsg = string.Format(TouchDesigner.Properties.Resources.str_Loschen_Bestatigen,item.Name);

            if ( MessageBoxResult.OK == MessageBox.Show(strMsg, title, MessageBoxButton.OKCancel))
            {
                result = true;
            }
            return result;
        }

        // Called by HandleCommand for the DeletePage command
        void HandleRoutedPageDelete(EventData eventData)
        {
            // This local named DataContext holds the page and hides the property, so
            // this.DataContext is used for the view model.
            PageContainer DataContext=null;

            object[] args = eventData.Args;
            if ((args != null) && (args.Length != 0))
            {
                DataContext = args[0] as PageContainer;
            }

            if (ConfirmDeletePageOperation(DataContext))
            {
                TouchPageCollectionViewModel viewModel = (this.DataContext as TouchPageCollectionViewModel);
                viewModel.DeletePage(DataContext);
            }
        }

        /// <summary>
        /// Deletes the selected page after confirmation, then marks the Delete command handled.
        /// CanExecute keeps its default of false, so the grid's own row removal does not run.
        /// </summary>
        private void Grid_PreviewCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            DataGrid control = (DataGrid)sender;
            if (e.Command == DataGrid.DeleteCommand)
            {
                PageContainer selectedItem = control.SelectedItem as PageContainer;
                if (selectedItem != null)
                {
                    if (ConfirmDeletePageOperation(selectedItem))
                    {
                        TouchPageCollectionViewModel viewModel = (this.DataContext as TouchPageCollectionViewModel);
                        viewModel.DeletePage(selectedItem);
                    }
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only GenericEventArgs carrying a non-empty command are handled; "DeletePage" is the sole
        /// command recognised, and its first argument is the page.
        /// </summary>
        private void HandleCommand(object sender, EventArgs e)
        {
            GenericEventArgs<EventData> args = e as GenericEventArgs<EventData>;
            if (args == null)
            {
                return;
            }
            EventData eventData = args.EventData;

            if ((eventData == null) || (string.IsNullOrEmpty(eventData.Command)))
            {
                return;
            }

            if (eventData.Command == "DeletePage")
            {
                HandleRoutedPageDelete(eventData);
            }
        }
    }
}
