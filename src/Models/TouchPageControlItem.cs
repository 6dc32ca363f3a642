/*
 * Holds the shared model for interactive page controls. It keeps a list of per-state image and
 * text entries, marker parameters for the target and status values, two child ids, and
 * compile-time numbers that are left out of XML. Each subclass supplies its control type and the
 * maximum number of state entries. For a new object, Init uses that maximum to build the list and
 * picks marker defaults by type. The update helpers copy one source state entry into one slot or
 * into all slots, and the lookup helpers scan the list for the first entry that has a given image
 * file. A change to a marker's DataFormat reaches UpdateInputRange through
 * MarkerParams_PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using TouchDesigner.Helper;
using TouchDesigner.ViewModelCore;
using TouchDesigner.ViewModels;

namespace TouchDesigner.Models
{
    [Serializable]
    public abstract class TouchPageControlItem : TouchPageItem
    {

        /// <summary>
        /// One entry per control state. Init sizes it from GetControlStateBgImagesMaxCount, and it
        /// stays null when that count is 0 or -1.
        /// </summary>
        private List<ControlImageAndTextInfo> imageAndTextInfoList = null;
        private byte btnDownEffectMode = 0;
        /// <summary>
        /// Init always overwrites this, so a newly created control never keeps it null.
        /// </summary>
        private string btnDownEffectColorName = null;
        /// <summary>
        /// Left null by every constructor here; TouchPagePushButtonItem's two-argument constructor
        /// creates it.
        /// </summary>
        private MarkerParams _targetMarkerParams = null;
        /// <summary>
        /// Created only by the two-argument constructor; the other constructors leave it null.
        /// </summary>
        private MarkerParams _statusMarkerParams = null;
        /// <summary>
        /// The parameterless constructor, the int constructor and Init set both child ids to
        /// int.MaxValue. The two-argument constructor leaves them at 0 until Init runs.
        /// </summary>
        private int childUniqueId0;
        private int childUniqueId1;
        /// <summary>
        /// Stored as bytes, so compile-time child numbers cannot go above 255.
        /// </summary>
        private byte compileTimeChildNo0 = 0;
        private byte compileTimeChildNo1 = 0;
        private int menuGroupId = 0;                                      //< menu objects ( sub objects of type TouchPageControlItem with id 0x4 ) which belond to a linkmenu have the same menu object
        

        /// <summary>
        /// Subclasses override this. Init's switch picks marker defaults from it, and
        /// ControlItemNone matches no case there, so nothing is changed for it.
        /// </summary>
        public virtual ControlItemType ControlModelType
        {
            get { return ControlItemType.ControlItemNone; }
        }


        /// <summary>
        /// Only needed if ControlModelType is TouchPageBitMapObject, TouchPageSWTimeObject
        /// </summary>
        public virtual bool UseInternalFileOnly
        {
            get { return false; }
        }

        /// <summary>
        /// needed by PropertGrid
        /// </summary>
        /// <returns>maximum count of allowed button state images or -1 if unknown</returns>
        public abstract int GetControlStateBgImagesMaxCount();

        /// <summary>
        /// ImagesUsed combines this result with the image check on the control's own list.
        /// </summary>
        public abstract bool HasSubControlWithImages();

        /// <summary>
        /// works only for TouchPageLinkMenuObject and TouchPageTouchPadViewObject
        /// ( which contains TouchPadLinkButton SubControls )
        /// </summary>
        /// <returns></returns>
        public virtual List<TouchPageControlItem> GetSubControlsAsFlatList()
        {
            // Null means the control has no sub controls, so callers check for null rather than
            // for an empty list.
            return null;
        }

        /// <summary>
        /// call RaisePropertyChanged which refreshes the property grid and canvas view
        /// call only from childs as PersonDialog
        /// </summary>
        /// <param name="property"></param>
        public void FireInternalControlTextFilePathesChanged(string property)
        {
            this.RaisePropertyChanged(property);
        }

        public List<ControlImageAndTextInfo> ImageAndTextInfoList
        {
            get { return imageAndTextInfoList; }
            // Replacing or updating entries inside the list, as the Update methods do, does not go
            // through this setter. Only assigning a new list does.
            set { SetProperty(ref imageAndTextInfoList, value); }
        }
        public byte BtnDownEffectMode
        {
            get { return btnDownEffectMode; }
            set { SetProperty(ref btnDownEffectMode, value); }
        }
        public string BtnDownEffectColorName
        {
            get { return btnDownEffectColorName; }
            set { SetProperty(ref btnDownEffectColorName, value); }
        }
        public MarkerParams TargetMarkerParams
        {
            get { return _targetMarkerParams; }
            set { SetProperty(ref _targetMarkerParams, value); }
        }
        public MarkerParams StatusMarkerParams
        {
            get { return _statusMarkerParams; }
            set { SetProperty(ref _statusMarkerParams, value); }
        }
        public int ChildUniqueId0
        {
            get { return childUniqueId0; }
            set { SetProperty(ref childUniqueId0, value); }
        }
        public int ChildUniqueId1
        {
            get { return childUniqueId1; }
            set { SetProperty(ref childUniqueId1, value); }
        }

        /// <summary>
        /// Only valid and set at compile time, nothing is saved to xml
        /// </summary>
        [XmlIgnore]
        public byte CompileTimeChildNo0
        {
            get { return compileTimeChildNo0; }
            // Plain assignment without SetProperty, like CompileTimeChildNo1 and MenuGroupId, so
            // no change notification is raised.
            set { compileTimeChildNo0 = value; }
        }
        /// <summary>
        /// Only valid and set at compile time, nothing is saved to xml
        /// </summary>
        [XmlIgnore]
        public byte CompileTimeChildNo1
        {
            get { return compileTimeChildNo1; }
            set { compileTimeChildNo1 = value; }
        }

        /// <summary>
        /// Only valid and set at compile time, nothing is saved to xml
        /// </summary>
        [XmlIgnore]
        public int MenuGroupId
        {
            get { return menuGroupId; }
            set { menuGroupId = value; }
        }

        /// <summary>
        /// StatusMarkerParams stays null on this path. Init dereferences it for most control types,
        /// so it must be assigned before Init runs for those types.
        /// </summary>
        public TouchPageControlItem() : base()
        {
            DimX = 100;
            DimY = 100;
            childUniqueId0 = int.MaxValue;
            childUniqueId1 = int.MaxValue;
        }

        /// <summary>
        /// Sizes the control to 100 by 100 and creates the status marker from the given format and
        /// scan mode. The child ids stay at 0 here.
        /// </summary>
        public TouchPageControlItem(uint dataFormat, uint scanMode) : base()
        {
            StatusMarkerParams = new MarkerParams(dataFormat, scanMode);
            DimX = 100;
            DimY = 100;
        }

        /// <summary>
        /// Sets only the child ids. The argument is not read, and DimX and DimY keep the base value
        /// of 0.
        /// </summary>
        public TouchPageControlItem(int unusedChildId) : base()
        {
            childUniqueId0 = int.MaxValue;
            childUniqueId1 = int.MaxValue;
        }

        /// <summary>
        /// Called if no xml deserializing is done but an object is newly created
        /// </summary>
        public override TouchPageItem Init()
        {
            ControlImageAndTextInfo imageInfo;
            List<ControlImageAndTextInfo> imageInfoList;
            // The subclass limit, for example 2 for link and push buttons. A value of 0 or -1
            // skips list creation.
            int count = GetControlStateBgImagesMaxCount();
            // An existing list is kept, so calling Init on an object that already has entries does
            // not reset them.
            if ((ImageAndTextInfoList == null) && (count > 0))
            {
                imageInfoList = new List<ControlImageAndTextInfo>();
                for (int i = 0; i < count; i++)
                {
                    imageInfo = new ControlImageAndTextInfo();
                    imageInfoList.Add(imageInfo);
                }
                this.ImageAndTextInfoList = imageInfoList;
            }
            BtnDownEffectColorName = "#80FFFFFF"; // should be default in ui but because its stored as new element in xml set it here
            // Types not listed below, including ControlItemNone, keep whatever marker settings
            // they already had.
            switch (ControlModelType)
            {
                case ControlItemType.ControlItemLinkButton:
                case ControlItemType.ControlItemDimButton:
                case ControlItemType.ControlItemButton:
                case ControlItemType.ControlItemPushButton:
                case ControlItemType.ControlItemBitmapValue:
                case ControlItemType.ControlItemSwTime:
                case ControlItemType.ControlItemLinkMenu:
                    StatusMarkerParams.BitMaskCode = 1;
                    StatusMarkerParams.DataFormat = 1;
                    break;
                case ControlItemType.ControlItemValueEdit:
                    StatusMarkerParams.BitMaskCode = 4; // no bitmask use
                    StatusMarkerParams.DataFormat = 5; // default is signed word
                    break;
                case ControlItemType.ControlItemSlider:
                case ControlItemType.ControlItemSliderView:
                    StatusMarkerParams.BitMaskCode = 4; // no bitmask use
                    StatusMarkerParams.DataFormat = 5;
                    break;
                // Bargraph pairs the bitmask code of the button group (1) with the data format of
                // the value group (5).
                case ControlItemType.ControlItemBargraph:
                    StatusMarkerParams.BitMaskCode = 1;
                    StatusMarkerParams.DataFormat = 5;
                    break;
            }
            // Reset here as well, so the 0 ids left by the two-argument constructor become
            // int.MaxValue once Init runs.
            childUniqueId0 = int.MaxValue;
            childUniqueId1 = int.MaxValue;
            // Returning this lets callers chain Init after construction. Overrides call base.Init
            // first and then reset their own fields.
            return this;
        }

        /// <summary>
        /// Copies the source item's entry at srcIndex into this item's slot at targetIndex. Any
        /// invalid input returns silently: a null source, an empty list on either side, an index
        /// out of range, or a null source entry. For example, srcIndex 1 with targetIndex 0 copies
        /// the source's second state into this item's first state.
        /// </summary>
        public virtual void UpdateImageAndTextInfoByIndex(int srcIndex, TouchPageControlItem srcItem, int targetIndex)
        {
            ControlImageAndTextInfo imageInfo = null;
            if (srcItem == null || srcItem.ImageAndTextInfoList == null || srcItem.ImageAndTextInfoList.Count == 0)
            {
                return;
            }
            if (srcIndex < 0 || srcIndex >= srcItem.ImageAndTextInfoList.Count)
            {
                return;
            }
            // Reads the other instance's private field, which is the same list that the property
            // returns.
            imageInfo = srcItem.imageAndTextInfoList[srcIndex];
            if (imageInfo == null)
            {
                return;
            }

            if (ImageAndTextInfoList == null || ImageAndTextInfoList.Count == 0)
            {
                return;
            }
            if (targetIndex < 0 || targetIndex >= ImageAndTextInfoList.Count)
            {
                return;
            }

            // A null slot is filled with ClassCopy.DeepClone of the source entry rather than the
            // source object itself. An existing slot keeps its reference and is updated through
            // Assign.
            if (ImageAndTextInfoList[targetIndex] == null)
            {
                ImageAndTextInfoList[targetIndex] = ClassCopy.DeepClone<ControlImageAndTextInfo>(imageInfo);
            }
            else
            {
                ImageAndTextInfoList[targetIndex].Assign(imageInfo);
            }
        }
        /// <summary>
        /// Copies one source state entry into every slot up to the allowed maximum. The loop uses
        /// GetControlStateBgImagesMaxCount, limited to the list count, so a list shorter than the
        /// maximum only has its existing slots updated.
        /// </summary>
        public virtual void UpdateImageAndTextInfoAll(int srcIndex, TouchPageControlItem srcItem)
        {
            ControlImageAndTextInfo imageInfo = null;
            if (srcItem == null || srcItem.ImageAndTextInfoList == null || srcItem.ImageAndTextInfoList.Count == 0)
            {
                return;
            }
            if (srcIndex < 0 || srcIndex >= srcItem.ImageAndTextInfoList.Count)
            {
                return;
            }
            imageInfo = srcItem.ImageAndTextInfoList[srcIndex];
            if (imageInfo == null)
            {
                return;
            }

            if ((ImageAndTextInfoList == null) || (ImageAndTextInfoList.Count == 0))
            {
                return;
            }
            // A maximum of -1 (unknown) gives Min(-1, n) = -1, so nothing is copied. A maximum of
            // 2 with a list count of 3 updates slots 0 and 1 and leaves slot 2 untouched.
            int count = Math.Min(GetControlStateBgImagesMaxCount(), ImageAndTextInfoList.Count);
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    // Uses the same null-slot handling as UpdateImageAndTextInfoByIndex.
                    if (ImageAndTextInfoList[i] == null)
                    {
                        ImageAndTextInfoList[i] = ClassCopy.DeepClone<ControlImageAndTextInfo>(imageInfo);
                    }
                    else
                    {
                        ImageAndTextInfoList[i].Assign(imageInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Empty in this class. MarkerParams_PropertyChanged calls it when DataFormat changes, so
        /// subclasses that need to react to the format override it.
        /// </summary>
        public virtual void UpdateInputRange()
        {
        }

        /// <summary>
        /// True if any state has an external image file, or if a sub control has images. A null
        /// list only checks the sub controls.
        /// </summary>
        public override bool ImagesUsed()
        {
            bool usedFlag = false;
            if (ImageAndTextInfoList == null)
            {
                return HasSubControlWithImages();
            }

            // Only BkImageFile counts here; InternalBkImageFile and merged image files are not
            // checked.
            foreach (ControlImageAndTextInfo bkInfo in ImageAndTextInfoList)
            {
                if ((bkInfo != null) && (!string.IsNullOrEmpty(bkInfo.BkImageFile)))
                {
                    usedFlag = true;
                    break;
                }
            }
            // Sub controls are checked even after an own image was found; the result is true
            // either way.
            if (HasSubControlWithImages())
            {
                usedFlag = true;
            }
            return usedFlag;
        }

        /// <summary>
        /// Returns the index of the first non-null entry with a non-empty BkImageFile. It returns
        /// null when there is no such entry or the list is null. For example, entries [null, entry
        /// with empty file, entry with a file] give 2.
        /// </summary>
        public int? GetFirstVisibleBkImageIndex()
        {
            int? retVal = null;
            if (ImageAndTextInfoList != null)
            {
                ControlImageAndTextInfo tmpBkInfo;
                for (int i = 0; i < ImageAndTextInfoList.Count; i++)
                {
                    tmpBkInfo = ImageAndTextInfoList[i];
                    if ((tmpBkInfo != null) && (!string.IsNullOrEmpty(tmpBkInfo.BkImageFile)))
                    {
                        retVal = i;
                        break;
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Same scan as GetFirstVisibleBkImageIndex, but it returns the file name instead of the
        /// index.
        /// </summary>
        public string GetFirstVisibleBkImageFile()
        {
            string retVal = null;
            if (ImageAndTextInfoList != null)
            {
                foreach (ControlImageAndTextInfo bkInfo in ImageAndTextInfoList)
                {
                    if ((bkInfo != null) && (!string.IsNullOrEmpty(bkInfo.BkImageFile)))
                    {
                        retVal = bkInfo.BkImageFile;
                        break;
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Scans InternalBkImageFile, which is set independently of BkImageFile, so this lookup and
        /// the one above can stop at different entries.
        /// </summary>
        public string GetFirstVisibleInternalBkImageFile()
        {
            string retVal = null;
            if (ImageAndTextInfoList != null)
            {
                foreach (ControlImageAndTextInfo bkInfo in ImageAndTextInfoList)
                {
                    if ((bkInfo != null) && (!string.IsNullOrEmpty(bkInfo.InternalBkImageFile)))
                    {
                        retVal = bkInfo.InternalBkImageFile;
                        break;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Scans InternalMergedBkImageFile. The overload below runs the same scan and also reports
        /// the entry's index.
        /// </summary>
        public string GetFirstVisibleMergedInternalBkImageFile()
        {
            string retVal = null;
            if (ImageAndTextInfoList != null)
            {
                foreach (ControlImageAndTextInfo bkInfo in ImageAndTextInfoList)
                {
                    if ((bkInfo != null) && (!string.IsNullOrEmpty(bkInfo.InternalMergedBkImageFile)))
                    {
                        retVal = bkInfo.InternalMergedBkImageFile;
                        break;
                    }
                }
            }
            return retVal;
        }

        public string GetFirstVisibleMergedInternalBkImageFile(ref int index)
        {
            string retVal = null;
            // Set to -1 before the scan, so the caller sees -1 whenever null is returned.
            index = -1;
            if (ImageAndTextInfoList != null)
            {
                ControlImageAndTextInfo bkInfo;
                for (int i = 0; i < ImageAndTextInfoList.Count; i++)
                {
                    bkInfo = ImageAndTextInfoList[i];
                    if ((bkInfo != null) && (!string.IsNullOrEmpty(bkInfo.InternalMergedBkImageFile)))
                    {
                        retVal = bkInfo.InternalMergedBkImageFile;
                        index = i;
                        break;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Copies each state's external image into the project folder. Relative paths are resolved
        /// against imageSrcPath. A null entry in the list is skipped, like in the lookups above.
        /// </summary>
        internal override void CopyExternalItemImages(string imageSrcPath, string dstPath)
        {
            string imageFilePath;
            int count = 0;
            // A null list leaves count at 0, so nothing is copied.
            if (ImageAndTextInfoList != null)
            {
                count = ImageAndTextInfoList.Count;
            }
            for (int i = 0; i < count; i++)
            {
                imageFilePath = null;
                if (ImageAndTextInfoList[i] != null)
                {
                    imageFilePath = ImageAndTextInfoList[i].BkImageFile;
                }
                // Entries without an external file are skipped. Internal and merged files are not
                // copied by this method.
                if (!string.IsNullOrEmpty(imageFilePath))
                {
                    AppHelper.CopyExternalImageFileToProject(AppHelper.BuildFullFilePathWithPath(imageFilePath, imageSrcPath), dstPath);
                }
            }
        }

        /// <summary>
        /// Handler with the PropertyChanged signature for marker parameters. Only the exact,
        /// case-sensitive name DataFormat triggers UpdateInputRange; any other property name is
        /// ignored.
        /// </summary>
        public void MarkerParams_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("DataFormat"))
            {
                this.UpdateInputRange();
            }
        }
    }
}
