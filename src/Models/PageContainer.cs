/*
 * Holds one touch page of a designer project: its display settings, special-mode text entries,
 * draw order and two item lists, one for static items and one for control items. Every property
 * setter except InternalColorBasedBkImageFile goes through SetProperty. Every create, clone,
 * duplicate, restore or delete on an item list raises a change notification named after the item's
 * type enum value. Only the (no, name) constructor allocates both item lists; a page made with the
 * parameterless constructor needs its lists set, for example by XML deserialization, before items
 * can be added. Init or PostInit then pads the special-mode text list and fills in a default draw
 * order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;
using System.ComponentModel;
using TouchDesigner.ViewModels;
using TouchDesigner.TypeConverter;
using TouchDesigner.Properties;
using System.Windows.Controls;
using TouchDesigner.ViewModelCore;
using TouchDesigner.Helper;
using System.Runtime.Serialization;

namespace TouchDesigner.Models
{
    [Serializable]
    public class PageContainer : ObservableObject, IComparable, IEquatable<int>
    {
        /// <summary>
        /// Binary serialization skips this field, so a deserialized page starts with 0 here until
        /// OnDeserialized assigns a new value.
        /// </summary>
        [NonSerialized]
        private int uniqueId;

        private List<TouchPageStaticItem> _staticPageItems;
        private List<TouchPageControlItem> _controlPageItems;
        /// <summary>
        /// Running counter used only to number default control item names; it is incremented by
        /// every create, clone and duplicate of a control item and is never reset or decremented on
        /// delete.
        /// </summary>
        private int tmpCtrlNo;

        /// <summary>
        /// Visible properties
        /// </summary>

        public int UniqueId
        {
            // Set from GetHashCode in both constructors and in OnDeserialized, so it identifies
            // this instance in memory; it is not a stable key across sessions.
            get { return this.uniqueId; }
            set { SetProperty(ref uniqueId, value); }
        }

        private int no;
        public int No
        {
            get { return this.no; }
            set { SetProperty(ref no, value); }
        }

        private string name;
        public string Name
        {
            get { return this.name; }
            set { SetProperty(ref name, value); }
        }

        private string bkImageFile;
        public string BkImageFile
        {
            get { return this.bkImageFile; }
            set { SetProperty(ref bkImageFile, value); }
        }

        private int pageBgImageScaleMode;
        public int PageBgImageScaleMode
        {
            get { return this.pageBgImageScaleMode; }
            set { SetProperty(ref pageBgImageScaleMode, value); }
        }

        private string bgColorName;
        public string BgColorName
        {
            get { return this.bgColorName; }
            set { SetProperty(ref bgColorName, value); }
        }

        private PageBgOptions pageBgOption;
        public PageBgOptions PageBgOption
        {
            get { return this.pageBgOption; }
            set { SetProperty(ref pageBgOption, value); }
        }

        private byte waitScanCycleAfterTouch;
        public byte WaitScanCycleAfterTouch
        {
            get { return this.waitScanCycleAfterTouch; }
            set { SetProperty(ref waitScanCycleAfterTouch, value); }
        }

        private int inactivityLinkPageNo;
        public int InactivityLinkPageNo
        {
            get { return this.inactivityLinkPageNo; }
            set { SetProperty(ref inactivityLinkPageNo, value); }
        }

        private int inactivityTimeout;
        public int InactivityTimeout
        {
            get { return this.inactivityTimeout; }
            // If SetProperty throws, the field is set to 0 instead of the requested value, so the
            // setter does not pass that exception on.
            set {
                try
                {
                    SetProperty(ref inactivityTimeout, value);
                }
                catch (Exception)
                {
                    SetProperty(ref inactivityTimeout, 0);
                }
            }
        }

        private byte pageIdIsyglt;
        public byte PageIdIsyglt
        {
            get { return this.pageIdIsyglt; }
            set { SetProperty(ref pageIdIsyglt, value); }
        }

        /// <summary>
        /// XmlSerializer needs every concrete subclass listed here; a new static item class missing
        /// from this list cannot be serialized as part of the page.
        /// </summary>
        [XmlArray("StaticPageItems"),
        XmlArrayItem("TouchPageTextItem", typeof(TouchPageTextItem)),
        XmlArrayItem("TouchPageLineItem", typeof(TouchPageLineItem)),
        XmlArrayItem("TouchPageBorderItem", typeof(TouchPageBorderItem)),
        XmlArrayItem("TouchPageImageItem", typeof(TouchPageImageItem))]
        public List<TouchPageStaticItem> StaticPageItems
        {
            get { return this._staticPageItems; }
            set { this.SetProperty(ref this._staticPageItems, value); }
        }

        /// <summary>
        /// Same rule as for StaticPageItems: each concrete control item class must be listed here,
        /// or serializing a page that holds one fails.
        /// </summary>
        [XmlArrayItem("TouchPageLinkButtonItem", typeof(TouchPageLinkButtonItem)),
XmlArrayItem("TouchPageDimButtonItem", typeof(TouchPageDimButtonItem)),
XmlArrayItem("TouchPagePushButtonItem", typeof(TouchPagePushButtonItem)),
XmlArrayItem("TouchPageBitmapValueItem", typeof(TouchPageBitmapValueItem)),
XmlArrayItem("TouchPageValueEditItem", typeof(TouchPageValueEditItem)),
XmlArrayItem("TouchPageSliderItem", typeof(TouchPageSliderItem)),
XmlArrayItem("TouchPageSliderViewItem", typeof(TouchPageSliderViewItem)),
XmlArrayItem("TouchPageBargraphItem", typeof(TouchPageBargraphItem)),
XmlArrayItem("TouchPageSwTimeItem", typeof(TouchPageSwTimeItem)),
XmlArrayItem("TouchPageColorButtonItem", typeof(TouchPageColorButtonItem)),
XmlArrayItem("TouchPageColorEditItem", typeof(TouchPageColorEditItem)),
XmlArrayItem("TouchPageLinkMenuItem", typeof(TouchPageLinkMenuItem))]
        public List<TouchPageControlItem> ControlPageItems
        {
            get { return this._controlPageItems; }
            set { this.SetProperty(ref this._controlPageItems, value); }
        }

        private string internalBkImageFile;
        public string InternalBkImageFile
        {
            get { return this.internalBkImageFile; }
            set { SetProperty(ref internalBkImageFile, value); }
        }

        private string internalColorBasedBkImageFile;
        public string InternalColorBasedBkImageFile
        {
            get { return this.internalColorBasedBkImageFile; }
            // This setter assigns the field directly and raises no change notification.
            set { this.internalColorBasedBkImageFile = value; }
        }

        private string internalMergedBkImageFile;
        public string InternalMergedBkImageFile
        {
            get { return this.internalMergedBkImageFile; }
            set { SetProperty(ref internalMergedBkImageFile, value); }
        }

        private int specialPageMode;
        public int SpecialPageMode
        {
            get { return this.specialPageMode; }
            set { SetProperty(ref specialPageMode, value); }
        }

        private int specialValue1;
        public int SpecialValue1
        {
            get { return this.specialValue1; }
            set { SetProperty(ref specialValue1, value); }
        }

        private int specialValue2;
        public int SpecialValue2
        {
            get { return this.specialValue2; }
            set { SetProperty(ref specialValue2, value); }
        }

        private List<PageSpecialModeTextInfo> pageSpecialModeTextInfos;
        public List<PageSpecialModeTextInfo> PageSpecialModeTextInfos
        {
            get { return this.pageSpecialModeTextInfos; }
            set { SetProperty(ref this.pageSpecialModeTextInfos, value); }
        }

        private int[] staticObjectsDrawOrder;
        public int[] StaticObjectsDrawOrder
        {
            get { return this.staticObjectsDrawOrder; }
            set { SetProperty(ref this.staticObjectsDrawOrder, value); }
        }

        public bool UseBkImage()
        {
            // True only for PageBgOptions.BkImage; every other option, including the constructors'
            // default BkColor, gives false.
            if (this.pageBgOption.Equals(PageBgOptions.BkImage))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a new list with the items whose runtime type equals type exactly; subclasses of
        /// type are not matched, and a null StaticPageItems gives an empty list, never null.
        /// </summary>
        internal List<TouchPageStaticItem> GetFilteredStaticItemListByType<T>(T type) where T : Type
        {
            List<TouchPageStaticItem> resultList = null;
            resultList = new List<TouchPageStaticItem>();

            if (this.StaticPageItems != null)
            {
                foreach (TouchPageStaticItem item in this.StaticPageItems)
                {
                    if (item.GetType().Equals(type))
                    {
                        resultList.Add(item);
                    }
                }
            }
            return resultList;
        }

        /// <summary>
        /// Same exact-type filter as GetFilteredStaticItemListByType, applied to ControlPageItems;
        /// it returns an empty list when that list is null.
        /// </summary>
        internal List<TouchPageControlItem> GetFilteredControlItemListByType<T>(T type) where T : Type
        {
            List<TouchPageControlItem> resultList = null;
            resultList = new List<TouchPageControlItem>();

            if (this.ControlPageItems != null)
            {
                foreach (TouchPageControlItem item in this.ControlPageItems)
                {
                    if (item.GetType().Equals(type))
                    {
                        resultList.Add(item);
                    }
                }
            }
            return resultList;
        }

        /// <summary>
        /// Used by XmlSerializer. It leaves No, Name, both item lists, the special-mode texts and
        /// the draw order unset, so Init or PostInit should follow before the page is used.
        /// </summary>
        public PageContainer()
        {
            this.UniqueId = this.GetHashCode();
            this.PageBgImageScaleMode = 0;
            this.PageBgOption = PageBgOptions.BkColor;
            this.BgColorName = "Black";
            // Both constructors use 255 as the default inactivity link target and 0 as the default
            // timeout.
            this.InactivityLinkPageNo = 255;
            this.InactivityTimeout = 0;
            this.WaitScanCycleAfterTouch = 5;
            this.SpecialPageMode = 1;
            this.PageIdIsyglt = 0;
        }

        /// <summary>
        /// Writes no and name to their fields directly, so neither raises a change notification
        /// during construction. The item lists and the default draw order are set up here, but the
        /// special-mode text list is left null until Init or PostInit runs.
        /// </summary>
        public PageContainer(int no, string name)
        {
            this.UniqueId = this.GetHashCode();
            this.no = no;
            this.name = name;
            this.PageBgOption = PageBgOptions.BkColor;
            this.BgColorName = "Black";
            InactivityLinkPageNo = 255;
            InactivityTimeout = 0;
            WaitScanCycleAfterTouch = 5;
            SpecialPageMode = 1;
            PageIdIsyglt = 0;

            this._staticPageItems = new List<TouchPageStaticItem>();
            this._controlPageItems = new List<TouchPageControlItem>();

            this.InitStaticObjectsDrawOrder();
        }

        /// <summary>
        /// Resets PageIdIsyglt to 0, makes sure there are at least 8 special-mode text entries and
        /// a draw order, then returns this so callers can chain it after the constructor.
        /// </summary>
        public PageContainer Init()
        {
            this.PageIdIsyglt = 0;
            PageSpecialModeTextInfo tmpSmTextInfo;
            List<PageSpecialModeTextInfo> tmpSmTextInfoList;
            int numOfSmTexts = 8;
            if (this.PageSpecialModeTextInfos == null)
            {
                tmpSmTextInfoList = new List<PageSpecialModeTextInfo>();
            }
            else
            {
                tmpSmTextInfoList = this.PageSpecialModeTextInfos;
            }
            // Only missing entries are added and each one gets its list index. For example, a list
            // holding 3 entries gets new entries with indexes 3 through 7. A list that already
            // holds 8 or more is left as it is.
            if (tmpSmTextInfoList.Count < 8)
            {
                for (int i = tmpSmTextInfoList.Count; i < numOfSmTexts; i++)
                {
                    tmpSmTextInfo = new PageSpecialModeTextInfo(i).Init();
                    tmpSmTextInfoList.Add(tmpSmTextInfo);
                }
                // The property is set again here, even when the existing list was filled in place,
                // so that the padded list is stored and goes through SetProperty.
                this.PageSpecialModeTextInfos = tmpSmTextInfoList;
            }
            this.InitStaticObjectsDrawOrder();
            return this;
        }

        /// <summary>
        /// Applies the same padding and draw-order default as Init, but keeps PageIdIsyglt. It then
        /// calls PostInit on each control item, so it suits a page whose contents were already
        /// loaded.
        /// </summary>
        public void PostInit()
        {
            PageSpecialModeTextInfo tmpSmTextInfo;
            List<PageSpecialModeTextInfo> tmpSmTextInfoList;
            int numOfSmTexts = 8;
            if (this.PageSpecialModeTextInfos == null)
            {
                tmpSmTextInfoList = new List<PageSpecialModeTextInfo>();
            }
            else
            {
                tmpSmTextInfoList = this.PageSpecialModeTextInfos;
            }
            if (tmpSmTextInfoList.Count < 8)
            {
                for (int i = tmpSmTextInfoList.Count; i < numOfSmTexts; i++)
                {
                    tmpSmTextInfo = new PageSpecialModeTextInfo(i).Init();
                    tmpSmTextInfoList.Add(tmpSmTextInfo);
                }
                this.PageSpecialModeTextInfos = tmpSmTextInfoList;
            }
            this.InitStaticObjectsDrawOrder();

            // Invokve PostInit for each ctrl element
            if (this.ControlPageItems != null)
            {
                foreach (TouchPageControlItem tpci in this.ControlPageItems)
                {
                    tpci.PostInit();
                }
            }
        }

        /// <summary>
        /// Assigns the four-entry default only when no order exists, so an order already loaded or
        /// set is kept.
        /// </summary>
        private void InitStaticObjectsDrawOrder()
        {
            // init static objects draw order if null
            if (this.StaticObjectsDrawOrder == null)
            {
                this.StaticObjectsDrawOrder = new int[4] { 8, 4, 2, 1 };
            }
        }

        /// <summary>
        /// Fills the page with sample content: 10 border items on a diagonal starting at (5,5) and
        /// stepping by (120,60), then 10 text items starting at (15,15) and stepping by (60,60). It
        /// needs StaticPageItems to be non-null and adds no change notifications.
        /// </summary>
        internal void MockInit()
        {
            TouchPageBorderItem item;
            int PosXStart = 5, PosYStart = 5, PosXStep = 120, PosYStep = 60;

            for (int i = 0; i < 10; i++)
            {
                item = new TouchPageBorderItem();
                item.PosX = PosXStart;
                item.PosY = PosYStart;
                item.BgColorName = "SkyBlue";
                item.FgColorName = "Red";
                item.CornerRadiusX = 25;
                item.CornerRadiusY = 25;
                PosXStart += PosXStep;
                PosYStart += PosYStep;
                this._staticPageItems.Add(item);
            }

            PosXStart = 15;
            PosYStart = 15;
            PosXStep = 60;
            PosYStep = 60;
            TouchPageTextItem titem;

            for (int i = 0; i < 10; i++)
            {
                titem = new TouchPageTextItem();
                titem.PosX = PosXStart;
                titem.PosY = PosYStart;
                titem.Text = "Seite " + No + " Feld " + i;
                PosXStart += PosXStep;
                PosYStart += PosYStep;
                this._staticPageItems.Add(titem);
            }

        }

        /// <summary>
        /// Compares the page number only, so a page equals the int that matches its No. This is
        /// unrelated to object.Equals.
        /// </summary>
        public bool Equals(int other)
        {
            if (other == this.No)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Orders pages by No: a page with No 3 compared to one with No 5 gives -1. Any object
        /// whose runtime type is not exactly this type compares as equal, giving 0.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!obj.GetType().Equals(this.GetType()))
            {
                return 0;
            }
            PageContainer compPc = (PageContainer)obj;
            if (this.No > compPc.No)
            {
                return 1;
            }
            if (this.No < compPc.No)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Deep-clones item, places the copy at the rounded position and adds it to the list that
        /// matches its base class. A null clone result is returned without adding anything, and a
        /// clone that is neither static nor control throws ArgumentException. This path does not
        /// rename control items.
        /// </summary>
        internal TouchPageItem CreateItemByClone(TouchPageItem item, double posX, double posY)
        {
            TouchPageItem clonedItem = null;
            StaticItemType stype = StaticItemType.StaticItemNone;
            ControlItemType ctype = ControlItemType.ControlItemNone;

            clonedItem = ClassCopy.DeepClone(item);
            if (clonedItem == null)
            {
                return clonedItem;
            }


            // Convert.ToInt32 rounds to the nearest integer and sends halves to the even
            // neighbour, so 10.5 becomes 10 and 11.5 becomes 12.
            clonedItem.PosX = System.Convert.ToInt32(posX);
            clonedItem.PosY = System.Convert.ToInt32(posY);


            if (clonedItem is TouchPageStaticItem)
            {
                this.StaticPageItems.Add(clonedItem as TouchPageStaticItem);
                stype = (clonedItem as TouchPageStaticItem).StaticModelType;
                // Listeners are told which item type changed through the enum value's name, not
                // through the name of a real property.
                RaisePropertyChanged(stype.ToString());
            }
            else if (clonedItem is TouchPageControlItem)
            {
                this.ControlPageItems.Add(clonedItem as TouchPageControlItem);
                ctype = (clonedItem as TouchPageControlItem).ControlModelType;
                RaisePropertyChanged(ctype.ToString());
            }
            else
            {
                throw new ArgumentException("Call with unsupported type!");
            }

            return clonedItem;
        }

        /// <summary>
        /// StaticItemNone only writes a console message and returns null with nothing added. A
        /// value outside the handled cases throws ArgumentException. Any other value adds a new
        /// item of the matching class and returns it.
        /// </summary>
        internal TouchPageStaticItem CreateStaticItem(StaticItemType enumType)
        {
            TouchPageStaticItem newItem = null;

            switch (enumType)
            {
                case StaticItemType.StaticItemNone:
                    Console.WriteLine("Illegal creation request for StaticItemType.StaticItemNone - ignored");
                    break;

                case StaticItemType.StaticItemText:
                    newItem = new TouchPageTextItem();
                    break;

                case StaticItemType.StaticItemLine:
                    newItem = new TouchPageLineItem();
                    break;

                case StaticItemType.StaticItemBorder:
                    newItem = new TouchPageBorderItem();
                    break;

                case StaticItemType.StaticItemImage:
                    newItem = new TouchPageImageItem();
                    break;

                default:
                    throw new ArgumentException("Unhandled StaticItemType value:" + enumType);
            }

            if (newItem != null)
            {
                this.StaticPageItems.Add(newItem);
                RaisePropertyChanged(enumType.ToString());
            }
            return newItem;
        }

        /// <summary>
        /// Adds an item that already exists back to the list without cloning or repositioning it; a
        /// null item is ignored.
        /// </summary>
        internal void RestoreStaticItemEntry(TouchPageStaticItem item)
        {
            if (item == null)
            {
                return;
            }
            this.StaticPageItems.Add(item);
            StaticItemType stype = (item as TouchPageStaticItem).StaticModelType;
            RaisePropertyChanged(stype.ToString());
            return;
        }


        /// <summary>
        /// Typed form of CreateItemByClone for static items. The copy is always added to
        /// StaticPageItems and placed at the rounded position.
        /// </summary>
        internal TouchPageStaticItem CreateStaticItemByClone(TouchPageStaticItem item, double posX, double posY)
        {
            TouchPageStaticItem clonedItem = ClassCopy.DeepClone<TouchPageStaticItem>(item);
            if (clonedItem == null)
            {
                return clonedItem;
            }

            clonedItem.PosX = System.Convert.ToInt32(posX);
            clonedItem.PosY = System.Convert.ToInt32(posY);
            this.StaticPageItems.Add(clonedItem);
            StaticItemType stype = (clonedItem as TouchPageStaticItem).StaticModelType;
            RaisePropertyChanged(stype.ToString());
            return clonedItem;
        }

        /// <summary>
        /// Same as CreateStaticItemByClone but takes integer coordinates, so no rounding takes
        /// place.
        /// </summary>
        internal TouchPageStaticItem DuplicateTouchPageStaticItem(TouchPageStaticItem item, int posX, int posY)
        {
            TouchPageStaticItem returnItem = null;
            returnItem = ClassCopy.DeepClone(item);
            if (returnItem != null)
            {
                returnItem.PosX = posX;
                returnItem.PosY = posY;
                this.StaticPageItems.Add(returnItem);
                StaticItemType stype = (returnItem as TouchPageStaticItem).StaticModelType;
                RaisePropertyChanged(stype.ToString());
            }
            return returnItem;
        }

        /// <summary>
        /// Reads the item type before removing it, so the notification can still name it. It
        /// returns false and raises nothing for null or for an item that is not in the list.
        /// </summary>
        internal bool DeleteStaticItem(TouchPageStaticItem item)
        {
            if (item == null)
            {
                return false;
            }
            StaticItemType stype = StaticItemType.StaticItemNone;
            stype = (item as TouchPageStaticItem).StaticModelType;
            if (this.StaticPageItems.Remove(item))
            {
                RaisePropertyChanged(stype.ToString());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Joins the type description and the number with one space: number 3 and description
        /// "Slider" give "Slider 3".
        /// </summary>
        internal string BuildDefaultControlItemName(int ctrlNo, string controlTypeName)
        {
            string name;
            name = controlTypeName + " " + ctrlNo;
            return name;
        }

        /// <summary>
        /// Creates a control item of the requested type with 2 bits per element and a type-specific
        /// first constructor argument, runs its Init, then names and adds it. It returns null for
        /// ControlItemNone or when the page already holds 64 control items, and it throws for any
        /// value outside the handled cases.
        /// </summary>
        internal TouchPageControlItem CreateControlItem(ControlItemType enumType)
        {
            TouchPageControlItem newItem = null;
            uint numOfBitsPerElement = 2;

            switch (enumType)
            {
                case ControlItemType.ControlItemNone:
                    Console.WriteLine("Illegal creation request for ControlItemType.ControlItemNone - ignored");
                    break;

                case ControlItemType.ControlItemLinkButton:
                    newItem = new TouchPageLinkButtonItem(1, numOfBitsPerElement).Init() as TouchPageControlItem;
                    break;

                case ControlItemType.ControlItemDimButton:
                    newItem = new TouchPageDimButtonItem(1, numOfBitsPerElement).Init() as TouchPageControlItem;
                    break;

                case ControlItemType.ControlItemPushButton:
                    newItem = new TouchPagePushButtonItem(1, numOfBitsPerElement).Init() as TouchPageControlItem;
                    break;

                case ControlItemType.ControlItemValueEdit:
                    newItem = new TouchPageValueEditItem(5, numOfBitsPerElement).Init() as TouchPageControlItem;
                    break;

                case ControlItemType.ControlItemSlider:
                    newItem = new TouchPageSliderItem(5, numOfBitsPerElement).Init() as TouchPageControlItem;
                    break;

                case ControlItemType.ControlItemSliderView:
                    newItem = new TouchPageSliderViewItem(5, numOfBitsPerElement).Init() as TouchPageControlItem;
                    break;

                case ControlItemType.ControlItemBitmapValue:
                    newItem = new TouchPageBitmapValueItem(1, numOfBitsPerElement).Init() as TouchPageControlItem;
                    break;

                case ControlItemType.ControlItemBargraph:
                    newItem = new TouchPageBargraphItem(5, numOfBitsPerElement).Init() as TouchPageControlItem;
                    break;

                case ControlItemType.ControlItemSwTime:
                    newItem = new TouchPageSwTimeItem(1, numOfBitsPerElement).Init() as TouchPageControlItem;
                    break;

                case ControlItemType.ControlItemColorButton:
                    newItem = new TouchPageColorButtonItem(0, numOfBitsPerElement).Init() as TouchPageControlItem;
                    break;

                case ControlItemType.ControlItemColorEdit:
                    newItem = new TouchPageColorEditItem(9, numOfBitsPerElement).Init() as TouchPageControlItem;
                    break;

                case ControlItemType.ControlItemLinkMenu:
                    newItem = new TouchPageLinkMenuItem(1, numOfBitsPerElement).Init() as TouchPageControlItem;
                    break;

                default:
                    throw new ArgumentException("Unhandled ControlItemType value:" + enumType);
            }

            if (newItem != null)
            {
                // The limit is checked after the item is built but before tmpCtrlNo is
                // incremented, so a rejected creation uses no name number and the new object is
                // dropped.
                if (this.ControlPageItems.Count >= 64)
                {
                    Console.Error.WriteLine("The maximum page item count is reached.");
                    return null;
                }

                // The type is read back from the instance, so the name and the notification follow
                // the item's own ControlModelType.
                enumType = newItem.ControlModelType;
                this.tmpCtrlNo++;
                // The counter is incremented before the name is built, so the first control item
                // created on a page is numbered 1.
                String name = this.BuildDefaultControlItemName(this.tmpCtrlNo, EnumHelper.Description(enumType));
                newItem.Name = name;
                this.ControlPageItems.Add(newItem);
                RaisePropertyChanged(enumType.ToString());
            }
            return newItem;
        }

        /// <summary>
        /// Adds an existing control item back to the list as it is, without renaming it and without
        /// checking the 64-item limit; a null item is ignored.
        /// </summary>
        internal void RestoreControlItemEntry(TouchPageControlItem item)
        {
            if (item == null)
            {
                return;
            }
            this.ControlPageItems.Add(item);
            ControlItemType ctype = (item as TouchPageControlItem).ControlModelType;
            RaisePropertyChanged(ctype.ToString());
            return;
        }

        /// <summary>
        /// Deep-clones a control item and places it at the rounded position. The counter always
        /// advances, but the generated name is used only when the source item has no name;
        /// otherwise the copy keeps the source name. Unlike CreateControlItem, this method does not
        /// check the 64-item limit.
        /// </summary>
        internal TouchPageControlItem CreateControlItemByClone(TouchPageControlItem item, double posX, double posY)
        {
            TouchPageControlItem clonedItem = ClassCopy.DeepClone(item);
            if (clonedItem == null)
            {
                return clonedItem;
            }

            ControlItemType ctype = clonedItem.ControlModelType;
            clonedItem.PosX = System.Convert.ToInt32(posX);
            clonedItem.PosY = System.Convert.ToInt32(posY);

            this.tmpCtrlNo++;
            String name = this.BuildDefaultControlItemName(this.tmpCtrlNo, EnumHelper.Description(ctype));
            // The test reads the source item's name, which the deep clone has copied, so a named
            // source gives a copy with the same name.
            if (String.IsNullOrEmpty(item.Name))
            {
                clonedItem.Name = name;
            }

            this.ControlPageItems.Add(clonedItem);

            ctype = clonedItem.ControlModelType;
            RaisePropertyChanged(ctype.ToString());

            return clonedItem;
        }

        /// <summary>
        /// Integer-coordinate form of CreateControlItemByClone, with the same naming rule and no
        /// check against the 64-item limit.
        /// </summary>
        internal TouchPageControlItem DuplicateTouchPageControlItem(TouchPageControlItem item, int posX, int posY)
        {
            TouchPageControlItem returnItem = null;

            returnItem = ClassCopy.DeepClone(item);

            if (returnItem != null)
            {
                ControlItemType ctype = returnItem.ControlModelType;

                this.tmpCtrlNo++;
                String name = this.BuildDefaultControlItemName(this.tmpCtrlNo, EnumHelper.Description(ctype));
                if (String.IsNullOrEmpty(item.Name))
                {
                    returnItem.Name = name;
                }

                returnItem.PosX = posX;
                returnItem.PosY = posY;

                this.ControlPageItems.Add(returnItem);

                RaisePropertyChanged(ctype.ToString());
            }
            return returnItem;
        }

        /// <summary>
        /// Like DeleteStaticItem: it raises the notification only when the item was actually
        /// removed, and it does not lower tmpCtrlNo.
        /// </summary>
        internal bool DeleteControlItem(TouchPageControlItem item)
        {
            if (item == null)
            {
                return false;
            }
            ControlItemType ctype = item.ControlModelType;
            if (this.ControlPageItems.Remove(item))
            {
                RaisePropertyChanged(ctype.ToString());
                return true;
            }
            return false;
        }

        #region Serialization & Deserialization ===============================================

        [OnSerializing]
        public void OnSerializing(StreamingContext context)
        {

        }

        /// <summary>
        /// Runs after binary deserialization. Because uniqueId is marked NonSerialized it arrives
        /// as 0, so a new id is assigned from this instance's hash code.
        /// </summary>
        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            if (this.UniqueId == 0)
            {
                // patch prior versions.
                this.UniqueId = this.GetHashCode();
            }
        }
        #endregion
    }
}
