/*
 * Drives the static-item panel. It holds one sub-view-model per static item type, follows the page
 * and item selected in ProjectViewModel, and exposes create, duplicate and delete commands that
 * forward to delegates set by the owner. Creating takes two steps: the create command shows the
 * type combo and resets the preselection to the first entry, then choosing an entry whose type is
 * not StaticItemNone calls the create delegate. It also watches its own PropertyChanged, so that
 * picking an external background image for a selected image item copies the file into the
 * project's image folder and sizes the item to the image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using TouchDesigner.Controls.ViewModels;
using TouchDesigner.Models;
using TouchDesigner.ViewModelCore;
using TouchDesigner;


namespace TouchDesigner.ViewModels
{
    internal class TouchStaticItemViewModel : ViewModelBase
    {
        /// <summary>
        /// The create handler returns the new item, but CreateItem does not use the result.
        /// </summary>
        public delegate TouchPageStaticItem TouchPageStaticItemCreateHandler(StaticItemType type);
        public delegate void TouchPageStaticItemDeleteHandler(TouchPageStaticItem item);
        public delegate void TouchPageStaticItemDuplicateHandler(TouchPageStaticItem item);

        /// <summary>
        /// The sub-view-model matching the type of the selected item; it is chosen by
        /// HandleSelectedItemVm.
        /// </summary>
        private StaticBaseViewModel                 currentViewModel;
        /// <summary>
        /// The type chosen in the combo while a new item is pending.
        /// </summary>
        private StaticBaseViewModel                 preselectedViewModel;
        private List<StaticBaseViewModel>           subViewModels;
        private PageContainer                       selectedPage;
        private ItemViewModelBase                   selectedItemVm;
        private string                              userBkImageFilePath;
        /// <summary>
        /// Refreshed from ProjectViewModel on every change event. While it is empty, no external
        /// image is imported.
        /// </summary>
        private string                              imageResourcePath;
        private string                              lastExternalImagePath;
        /// <summary>
        /// True only while LoadVMVars runs, so that Self_PropertyChanged ignores the path it loads.
        /// </summary>
        private bool                                initialSelItemLoad;
        private Visibility                          typeSelComboVisibility;
        private Visibility                          typeInfoVisibility;
        /// <summary>
        /// Arms CreateItem. It is set when a non-none type is preselected and cleared whenever the
        /// pending state is reset.
        /// </summary>
        private bool                                createNewInitialized;
        private DelegateCommand<String>         cmdCreateItem;
        private DelegateCommand<String>         cmdDuplicateItem;
        private DelegateCommand<String>         cmdDeleteItem;

        /// <summary>
        /// A null delegate makes the matching command do nothing.
        /// </summary>
        public TouchPageStaticItemCreateHandler  StaticItemCreateDelegate;
        public TouchPageStaticItemDuplicateHandler  StaticItemDuplicateDelegate;
        public TouchPageStaticItemDeleteHandler  StaticItemDeleteDelegate;

        /// <summary>
        /// Filled once in the constructor. Index 0 holds StaticNoneItemViewModel, which
        /// SetPreCreateNewItemState reuses as the reset entry.
        /// </summary>
        public List<StaticBaseViewModel> SubViewModels
        {
            get
            {
                if (subViewModels == null)
                    subViewModels = new List<StaticBaseViewModel>();

                return subViewModels;
            }
        }

        public StaticBaseViewModel PreselectedViewModel
        {
            get { return preselectedViewModel; }
            // Preselecting an entry whose type is not StaticItemNone creates the item at once. Any
            // other value only disarms creation.
            set
            {
                    SetProperty(ref preselectedViewModel, value);
                    if (preselectedViewModel != null && preselectedViewModel.StaticModelType != StaticItemType.StaticItemNone)
                    {
                        createNewInitialized = true;
                        CreateItem();
                    }
                    else
                    createNewInitialized = false;
            }
        }

        public StaticBaseViewModel CurrentViewModel
        {
            get { return currentViewModel; }
            set
            {
                SetProperty(ref currentViewModel, value);
            }
        }

        public PageContainer SelectedPage
        {
            get { return selectedPage; }
            // A page change cancels any pending creation and re-queries all three commands, since
            // each needs a selected page.
            set
            {
                SetProperty(ref selectedPage, value);
                SetPreCreateNewItemState(true);
                this.CmdCreateItem.RaiseCanExecuteChanged();
                this.CmdDuplicateItem.RaiseCanExecuteChanged();
                this.CmdDeleteItem.RaiseCanExecuteChanged();
            }
        }

        public ItemViewModelBase SelectedItemVm
        {
            get { return selectedItemVm; }
            // Reloads the image path and cancels any pending creation before the commands
            // re-query. TypeInfoVisibility then follows whether an item is selected.
            set
            {
                SetProperty(ref selectedItemVm, value);
                LoadVMVars();
                SetPreCreateNewItemState(true);
                CmdCreateItem.RaiseCanExecuteChanged();
                CmdDuplicateItem.RaiseCanExecuteChanged();
                CmdDeleteItem.RaiseCanExecuteChanged();
                if (value != null)
                    TypeInfoVisibility = Visibility.Visible;
                else
                    TypeInfoVisibility = Visibility.Hidden;
            }
        }

        public string UserBkImageFilePath
        {
            get { return userBkImageFilePath; }
            set { SetProperty(ref userBkImageFilePath, value); }
        }
        public string LastExternalImagePath
        {
            // Always reads the application settings and falls back to the project image folder
            // when the stored value is empty. The setter stores only non-empty paths.
            get
            {
                lastExternalImagePath = Properties.Settings.Default.LastExternalImagePath;
                if (String.IsNullOrEmpty(lastExternalImagePath))
                    lastExternalImagePath = imageResourcePath;
                return lastExternalImagePath;
            }
            set
            {
                SetProperty(ref lastExternalImagePath, value);
                if (!String.IsNullOrEmpty(lastExternalImagePath))
                    Properties.Settings.Default.LastExternalImagePath = lastExternalImagePath;
            }
        }

        public Visibility TypeSelComboVisibility
        {
            get { return typeSelComboVisibility; }
            set { SetProperty(ref typeSelComboVisibility, value); }
        }
        public Visibility TypeInfoVisibility
        {
            get { return typeInfoVisibility; }
            set { SetProperty(ref typeInfoVisibility, value); }
        }
        /// <summary>
        /// Builds the sub-view-models in fixed order, starts on the none entry with the type combo
        /// collapsed, and subscribes to its own PropertyChanged for the image import.
        /// </summary>
        public TouchStaticItemViewModel()
        {
            SubViewModels.Add(new StaticNoneItemViewModel());
            SubViewModels.Add(new TextItemViewModel());
            SubViewModels.Add(new LineItemViewModel());
            SubViewModels.Add(new BorderItemViewModel());
            SubViewModels.Add(new ImageItemViewModel());
            CurrentViewModel = SubViewModels[0];
            this.TypeSelComboVisibility = Visibility.Collapsed;
            this.TypeInfoVisibility = Visibility.Hidden;
            createNewInitialized = false;
            this.PropertyChanged += Self_PropertyChanged;
        }

        /// <summary>
        /// Shows the selected image item's background file, or null for any other item. The flag
        /// around the assignment stops the import in Self_PropertyChanged from firing for a file
        /// the item already uses.
        /// </summary>
        internal void LoadVMVars()
        {
            TouchPageImageItem  imageItem = null;
            initialSelItemLoad = true;

            if (SelectedItemVm != null && SelectedItemVm.ModelItem != null)
                imageItem = SelectedItemVm.ModelItem as TouchPageImageItem;

            if (imageItem != null)
                UserBkImageFilePath = imageItem.BkImageFile;
            else
                UserBkImageFilePath = null;

            initialSelItemLoad = false;
        }

        /// <summary>
        /// Executing the command does not create anything. It only opens the type selection, and
        /// the actual creation happens when PreselectedViewModel is set.
        /// </summary>
        public DelegateCommand<String> CmdCreateItem
        {
            get
            {
                if (cmdCreateItem == null)
                    cmdCreateItem = new DelegateCommand<String>((p) => { this.OnPreCreateItem(); }, (p) => { return this.CanCreateItem(); });
                return cmdCreateItem;
            }
        }
        public DelegateCommand<String> CmdDuplicateItem
        {
            get
            {
                if (cmdDuplicateItem == null)
                    cmdDuplicateItem = new DelegateCommand<String>((p) => { this.OnDuplicateItem(); }, (p) => { return this.CanDuplicateItem(); });
                return cmdDuplicateItem;
            }
        }
        public DelegateCommand<String> CmdDeleteItem
        {
            get
            {
                if (cmdDeleteItem == null)
                    cmdDeleteItem = new DelegateCommand<String>((p) => { this.OnDeleteItem(); }, (p) => { return this.CanDeleteItem(); });
                return cmdDeleteItem;
            }
        }

        /// <summary>
        /// With clear set, it cancels a pending creation and hides the combo. Otherwise it starts
        /// one by deselecting the item, resetting current and preselected to entry 0, and showing
        /// the combo.
        /// </summary>
        private void SetPreCreateNewItemState(Boolean clear)
        {
            if (clear)
            {
                createNewInitialized = false;
                this.TypeSelComboVisibility = Visibility.Collapsed;
            }
            else
            {
                // Must come before showing the combo. The SelectedItemVm setter calls this method
                // with clear set, which collapses the combo again.
                SelectedItemVm = null;
                CurrentViewModel = SubViewModels[0];
                PreselectedViewModel = SubViewModels[0];
                this.TypeSelComboVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs only when armed. The pending state is reset before the delegate call, so the combo
        /// collapses whether or not a delegate is attached.
        /// </summary>
        private void CreateItem()
        {
            if (!createNewInitialized)
                return;

            StaticItemType staticType;
            var            vm = PreselectedViewModel;

            SetPreCreateNewItemState(true);
            if (vm == null)
                return;

            staticType = vm.StaticModelType;
            if (staticType != StaticItemType.StaticItemNone)
            {
                if (this.StaticItemCreateDelegate != null)
                    this.StaticItemCreateDelegate(staticType);
            }
        }

        private void OnPreCreateItem()
        {
            SetPreCreateNewItemState(false);
        }
        /// <summary>
        /// Needs a selected page. currentViewModel is set in the constructor, so its check only
        /// matters if it is later cleared.
        /// </summary>
        private Boolean CanCreateItem()
        {
            if (currentViewModel == null)
                return false;
            if (this.SelectedPage == null)
                return false;
            return true;
        }

        private void OnDuplicateItem()
        {
            if (SelectedItemVm != null)
            {
                TouchPageStaticItem  item;
 
                item = SelectedItemVm.ModelItem as TouchPageStaticItem;
                if (this.StaticItemDuplicateDelegate != null)
                    this.StaticItemDuplicateDelegate(item);
            }
        }
        /// <summary>
        /// Accepts any model that is TouchPageStaticItem or derives from it.
        /// </summary>
        private Boolean CanDuplicateItem()
        {
            if (this.SelectedPage == null)
                return false;
            if (this.SelectedItemVm == null || this.SelectedItemVm.ModelItem == null)
                return false;
            if (typeof(TouchPageStaticItem).IsAssignableFrom(SelectedItemVm.ModelItem.GetType()) == false)
                return false;
            return true;
        }
        private void OnDeleteItem()
        {
            if (SelectedItemVm != null)
            {
                TouchPageStaticItem item;

                item = SelectedItemVm.ModelItem as TouchPageStaticItem;
                if (this.StaticItemDeleteDelegate != null)
                    this.StaticItemDeleteDelegate(item);
            }
        }
        /// <summary>
        /// Narrower than duplicate: the model's immediate base class must be TouchPageStaticItem,
        /// so TouchPageStaticItem itself and deeper subclasses cannot be deleted.
        /// </summary>
        private Boolean CanDeleteItem()
        {
            if (SelectedPage == null)
                return false;
            if (SelectedItemVm == null || SelectedItemVm.ModelItem == null)
                return false;
            if (SelectedItemVm.ModelItem.GetType().BaseType != typeof(TouchPageStaticItem))
                return false;
            if (typeof(TouchPageStaticItem).IsAssignableFrom(SelectedItemVm.ModelItem.GetType()) == false)
                return false;
            return true;
        }
        /// <summary>
        /// Maps the model type to its sub-view-model. For example, TouchPageLineItem maps to
        /// LineItemViewModel, and a null item maps to the none entry. A model that is not a static
        /// item, or a static subtype with no mapping, leaves type null, so the current selection
        /// stays unchanged.
        /// </summary>
        internal void HandleSelectedItemVm(TouchDesigner.Controls.ViewModels.ItemViewModelBase itemVm)
        {
            TouchPageItem itemViewModelBase = null;
            Type type = null;

            if (itemVm != null)
                itemViewModelBase = itemVm.ModelItem;

            if (itemViewModelBase == null)
            {
                type = typeof(StaticNoneItemViewModel);
            }
            else if (itemViewModelBase.GetType().IsSubclassOf(typeof(TouchPageStaticItem)))
            {
                if (itemViewModelBase.GetType() == typeof(TouchPageTextItem))
                    type = typeof(TextItemViewModel);
                else if (itemViewModelBase.GetType() == typeof(TouchPageLineItem))
                    type = typeof(LineItemViewModel);
                else if (itemViewModelBase.GetType() == typeof(TouchPageBorderItem))
                    type = typeof(BorderItemViewModel);
                else if (itemViewModelBase.GetType() == typeof(TouchPageImageItem))
                    type = typeof(ImageItemViewModel);
            }

            if (type != null)
            {
                foreach (StaticBaseViewModel vm in subViewModels)
                {
                    if (vm.GetType() == type)
                    {
                        // Changes of VM have to be done before 
                        CurrentViewModel = vm;
                        // Setting the selection runs LoadVMVars and re-queries the commands, with
                        // CurrentViewModel already matching the new item.
                        SelectedItemVm = itemVm;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Requeries commands for every event, but reacts further only to a sender whose exact type
        /// is ProjectViewModel; subclasses are ignored. The image folder is refreshed before the
        /// selection is handled, so an import triggered afterwards uses the current project's path.
        /// </summary>
        public void ProjectVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            CommandManager.InvalidateRequerySuggested();

            if (sender != null && sender.GetType() == typeof(ProjectViewModel))
            {
                ProjectViewModel projectVm = sender as ProjectViewModel;
                const string pageProperty = "SelectedPage";
                const string itemProperty = "SelectedItemVm";

                this.imageResourcePath = projectVm.GetResourcesImagePath();

                if (e.PropertyName.Equals(pageProperty))
                {
                    this.SelectedPage = projectVm.SelectedPage;

                    // A page change always drops the item selection and shows the none
                    // sub-view-model.
                    this.SelectedItemVm = null;
                    this.HandleSelectedItemVm(null);
                }
                else if (e.PropertyName.Equals(itemProperty))
                {
                    ItemViewModelBase  vmItem = projectVm.SelectedItemVm;
                    this.HandleSelectedItemVm(vmItem);
                }
            }
        }

        //
        // Selfmade PropertyChanged event.
        //
        // Attention!: The following code must not be fired initially when a ItemVM is selected.
        //             Only set image from external to ImageItem when user click on "Select an external background image"
        public void Self_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Ignores other senders, a missing image folder, and the path written during
            // LoadVMVars.
            if (sender != this)
                return;
            if (String.IsNullOrEmpty(imageResourcePath))
                return;
            if (initialSelItemLoad)
                return;
            if (e.PropertyName.Equals(@"UserBkImageFilePath"))
            {
                TouchPageImageItem imageItem = null;
                
                if (SelectedItemVm != null && SelectedItemVm.ModelItem != null)
                   imageItem = SelectedItemVm.ModelItem as TouchPageImageItem;

                if (imageItem != null)
                {
                    // Null when the selected view model is not an ImageItemStaticViewModel; the
                    // aspect-ratio steps are then skipped.
                    var     imageItemVM = SelectedItemVm as ImageItemStaticViewModel;
                    String  extPath = UserBkImageFilePath;

                    if (!String.IsNullOrEmpty(extPath))
                    {
                        var  extFilename = System.IO.Path.GetFileName(extPath);
                        var  extPathDir = System.IO.Path.GetDirectoryName(extPath);
                        var  targetPath = System.IO.Path.Combine(this.imageResourcePath, extFilename);

                        // Only a path with a directory part is imported. The bare file name
                        // written back below raises this handler again but stops here, which
                        // prevents a second copy.
                        if (!String.IsNullOrEmpty(extPathDir))
                        {
                            // An empty result means the copy failed, and the item is left
                            // unchanged.
                            var  copiedPath = TouchDesigner.Helper.AppHelper.CopyExternalImageFileToProject(extPath, this.imageResourcePath);

                            if (!String.IsNullOrEmpty(copiedPath))
                            {
                                try
                                {
                                    // Aspect locking is released so that width and height can both
                                    // take the image's size. For example, a 640 x 480 image gives
                                    // DimX 640 and DimY 480.
                                    if (imageItemVM != null)
                                        imageItemVM.LockAspectRatio = false;
                                    var  imageSize = Helper.ImageHelper.GetImageSize(copiedPath);
                                    imageItem.DimX = Convert.ToInt32(imageSize.Width);
                                    imageItem.DimY = Convert.ToInt32(imageSize.Height);
                                }
                                catch (Exception ex)
                                {
                                    // A failure to read the size is only logged; the file name is
                                    // still assigned below.
                                    Console.Error.WriteLine(ex.Message);
                                }
                                imageItem.BkImageFile = extFilename;
                                UserBkImageFilePath = imageItem.BkImageFile;
                                if (imageItemVM != null)
                                    imageItemVM.LockAspectRatio = true;
                            }
                        }
                    }
                }
            }
        }
    }
}
