/*
 * Wraps a page item model in a view model that exposes its position, size, collapse state and page
 * number as change-notifying properties, and links view and model through PropertyChanged
 * handlers. BindEnclosedModel is the binding path. It moves the Self_PropertyChanged and
 * Model_PropertyChanged subscriptions onto the new model, and then sets ModelItem. That setter
 * raises "ModelItem" and copies PosX/PosY into ItemPosX/ItemPosY. It then points the model's
 * WrapperModel back at this view model and calls the PostBindEnclosedModel hook. The position
 * setters validate against the placement container and write to the model only when validation
 * passes. LinkButtonControlViewModel_Unused binds its model inside its own constructor and loads a
 * background brush from the first visible merged image.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TouchDesigner.Helper;
using TouchDesigner.Models;
using TouchDesigner.ViewModelCore;
using TouchDesigner.Validation;

namespace TouchDesigner.Controls.ViewModels
{
    public abstract class ItemViewModelBase : ViewModelBase
    {
        int uniqueId;

        TouchPageItem modelItem;

        string internalImagePath;

        Brush selectedItemBorderBrush;

        /// <summary>
        /// The area the item is placed in; ItemPosX and ItemPosY validate against its width and
        /// height.
        /// </summary>
        Size placementContainerSize;

        int itemPosX;
        int itemPosY;
        int itemDimX;
        int itemDimY;

        bool stateCollapsed;

        int compoundWidth;
        int compoundHeight;

        int parentPageNo;

        /// <summary>
        /// False by default; derived view models override it to allow collapsing.
        /// </summary>
        public virtual bool CollapseOption { get { return false; } }

        public int UniqueId
        {
            get { return uniqueId; }
            set { uniqueId = value; }
        }

        public TouchPageItem ModelItem
        {
            get { return modelItem; }
            // Detaches the old model's handler first, so a replaced model no longer drives this
            // view model. The "ModelItem" notification raised by SetProperty is what derived
            // classes use to do their first refresh. Positions are copied only after the field is
            // set, because the position setters read ModelItem.
            set
            {
                if (ModelItem != null) ModelItem.PropertyChanged -= Model_PropertyChanged;
                SetProperty<TouchPageItem>(ref modelItem, value, "ModelItem");

                if (value != null)
                {
                    ItemPosX = value.PosX;
                    ItemPosY = value.PosY;
                }
            }
        }

        public Size PlacementContainerSize
        {
            get { return placementContainerSize; }
            set { SetProperty<Size>(ref placementContainerSize, value, "PlacementContainerSize"); }
        }

        public Brush SelectedItemBorderBrush
        {
            get { return selectedItemBorderBrush; }
            set { SetProperty<Brush>(ref selectedItemBorderBrush, value, "SelectedItemBorderBrush"); }
        }

        public string InternalImagePath
        {
            get { return internalImagePath; }
            set { internalImagePath = value; }
        }

        // to disambiguous with dependency property "ModelItem" of WPF
        public TouchPageItem GetModel()
        {
            return modelItem;
        }

        public int ItemPosX
        {
            get { return itemPosX; }
            // A changed value is run through ItemVisibilityValidator against the container width.
            // On success any "ItemPosX" error is cleared and the model's PosX takes the value. On
            // failure the error text is recorded and the model keeps its old PosX. ModelItem must
            // be non-null whenever the value changes.
            set
            {
                if (value != itemPosX)
                {
                    // The validator receives a copy, so whatever it adjusts never reaches the
                    // model or the field.
                    double adjustedPosX = value;

                    ErrorInfo validationError = new ErrorInfo();
                    if (ItemVisibilityValidator.ValidateAndFixItemVisibilityHorz(
                            ref adjustedPosX,
                            ModelItem.DimX, ModelItem.DimX,
                            PlacementContainerSize.Width,
                            0,
                            false, // ItemVisibilityValidator.operOption = ToggleInControlArea == FALSE
                            validationError
                            ) == true
                    )
                    {
                        RemoveError(null, "ItemPosX");

                        ModelItem.PosX = value;
                    }
                    else
                    {
                        AddError(validationError.ErrorText, false, "ItemPosX");
                    }
                }

                // The view-model field takes the entered value even when validation failed, so the
                // view shows what was typed next to the error.
                SetProperty<int>(ref itemPosX, value, "ItemPosX");
            }
        }

        public int ItemPosY
        {
            get { return itemPosY; }
            // Works like ItemPosX, but checks the model's DimY against the container height and
            // keeps errors under "ItemPosY".
            set
            {
                if (value != itemPosY)
                {
                    double adjustedPosY = value;

                    ErrorInfo validationError = new ErrorInfo();
                    if (ItemVisibilityValidator.ValidateAndFixItemVisibilityHorz(
                            ref adjustedPosY,
                            ModelItem.DimY, ModelItem.DimY,
                            PlacementContainerSize.Height,
                            0,
                            false, // ItemVisibilityValidator.operOption = ToggleInControlArea == FALSE
                            validationError
                            ) == true
                    )
                    {
                        RemoveError(null, "ItemPosY");

                        ModelItem.PosY = value;
                    }
                    else
                    {
                        AddError(validationError.ErrorText, false, "ItemPosY");
                    }
                }

                SetProperty<int>(ref itemPosY, value, "ItemPosY");
            }
        }

        public int ItemDimX
        {
            get { return itemDimX; }
            set { SetProperty<int>(ref itemDimX, value, "ItemDimX"); }
        }

        public int ItemDimY
        {
            get { return itemDimY; }
            set { SetProperty<int>(ref itemDimY, value, "ItemDimY"); }
        }

        public bool StateCollapsed
        {
            get { return stateCollapsed; }
            set { SetProperty<bool>(ref stateCollapsed, value, "StateCollapsed"); }
        }

        public int CompoundWidth
        {
            get { return compoundWidth; }
            set { SetProperty<int>(ref compoundWidth, value, "CompoundWidth"); }
        }

        public int CompoundHeight
        {
            get { return compoundHeight; }
            set { SetProperty<int>(ref compoundHeight, value, "CompoundHeight"); }
        }

        public int ParentPageNo
        {
            get { return parentPageNo; }
            set { SetProperty<int>(ref parentPageNo, value, "ParentPageNo"); }
        }


        /// <summary>
        /// UniqueId is taken from the object's hash code, and ParentPageNo starts at 0xff until a
        /// page assigns it.
        /// </summary>
        public ItemViewModelBase(Size containerSize)
        {
            UniqueId = this.GetHashCode();

            PlacementContainerSize = containerSize;

            ParentPageNo = 0xff;
        }

        protected virtual void Self_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            //nop: do nothing by default
        }

        protected virtual void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            //nop: do nothing by default
        }

        //called after ctor
        protected virtual void PostInit()
        {
            //nop: do nothing by default
        }

        /// <summary>
        /// Handlers are subscribed before ModelItem is assigned, so the "ModelItem" notification
        /// reaches Self_PropertyChanged and derived classes refresh on bind. Passing null removes
        /// the subscriptions for the current model and clears ModelItem, without subscribing
        /// anything new.
        /// </summary>
        internal virtual void BindEnclosedModel(TouchPageItem item)
        {
            if (ModelItem != null)
            {
                PropertyChanged  -= Self_PropertyChanged;
                ModelItem.PropertyChanged -= Model_PropertyChanged;
            }
            if (item != null)
            {
                PropertyChanged  += Self_PropertyChanged;
                item.PropertyChanged += Model_PropertyChanged;
            } 
            
            ModelItem = item;// note: ModelItem's setter will call value.PropertyChanged() to notify

            // Gives the model a reference back to this view model; UnbindEnclosedModel clears it.
            if (item != null) item.WrapperModel = this;

            PostBindEnclosedModel();
        }

        internal virtual void PostBindEnclosedModel()
        {
            //nop
        }

        /// <summary>
        /// Removes both handlers and the back-reference but leaves ModelItem set, so GetModel still
        /// returns the model afterwards.
        /// </summary>
        internal virtual void UnbindEnclosedModel()
        {
            PropertyChanged  -= Self_PropertyChanged;
            if (ModelItem != null) ModelItem.PropertyChanged -= Model_PropertyChanged;

            if (ModelItem != null) ModelItem.WrapperModel = null;
        }

        internal virtual void FinalAdjust()
        {
            //nop
        }
    }

    //-----------------------------------------------------
    public class LinkButtonControlViewModel_Unused : ItemViewModelBase
    {
        Brush bkBrush;
        public Brush BkBrush
        {
            get { return bkBrush; }
            set { SetProperty<Brush>(ref bkBrush, value, "BkBrush"); }
        }

        /// <summary>
        /// The model must not be null, because a handler is attached to it right after assignment.
        /// </summary>
        internal LinkButtonControlViewModel_Unused(TouchPageControlItem modelItem, Size containerSize, string internalImagePath) 
            : base(containerSize)
        {
            InternalImagePath = internalImagePath;

            //bind model
            //rect change of parent viewmodel will be called same time as this ctor
            //that means this should be called after derived ctor finished
            PropertyChanged += Self_PropertyChanged;
            ModelItem       = modelItem; // note: ModelItem's setter will call value.PropertyChanged() to notify
            ModelItem.PropertyChanged += Model_PropertyChanged;
        }

        /// <summary>
        /// Unlike the button view model, it looks up no image index and leaves any inner box alone;
        /// it only rebuilds BkBrush from the first visible merged image file.
        /// </summary>
        internal void RefreshBkBrush()
        {
            string               fullFilePath    = null;
            BitmapImage          bitmapImage     = null;
            ImageBrush           imageBrush      = null;
            TouchPageControlItem controlItem     = ModelItem as TouchPageControlItem;

            if (controlItem == null) return;

            fullFilePath = AppHelper.BuildFullFilePathWithPath(
                        controlItem.GetFirstVisibleMergedInternalBkImageFile(),
                        InternalImagePath);

            if (!string.IsNullOrEmpty(fullFilePath))
            {
                try
                {
                    using (FileStream stream = new FileStream(fullFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        bitmapImage              = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = stream;
                        bitmapImage.CacheOption  = BitmapCacheOption.OnLoad;
                        bitmapImage.EndInit();
                        bitmapImage.Freeze();
                    }

                    imageBrush             = new ImageBrush();
                    imageBrush.Stretch     = Stretch.Fill;
                    imageBrush.ImageSource = bitmapImage;

                    BkBrush = null;    // force property changed notification
                    BkBrush = imageBrush;
                }
                catch (Exception e)
                {
                    // A file that cannot be opened or decoded leaves the previous brush in place.
                    Console.Error.WriteLine("Can't open image file: " + e.Message);
                }
            }
        }

        protected override void Self_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.Self_PropertyChanged(sender, e);

            //model has been bound
            if (e.PropertyName.Equals("ModelItem"))
            {
                RefreshBkBrush();
            }
        }

        protected override void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.Model_PropertyChanged(sender, e);

            if (e.PropertyName.StartsWith("InternalMerged")) RefreshBkBrush();
        }
    }

}
