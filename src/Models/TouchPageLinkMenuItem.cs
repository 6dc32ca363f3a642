/*
 * Models a link menu control that owns two lists of sub-items, groups 0 and 1, plus an
 * orientation, a button count and an open-on-page-load byte. FixMinMaxSubMenutItems pads or trims
 * a list to fit a size window with a floor of three. Init and PostInit apply a window of 3 to 16,
 * and UpdateSubItemsCount narrows it to exactly LinkMenuButtonCount when that count lies between 3
 * and 16. UpdateImageAndTextInfoAll copies one image-and-text entry from a source item into every
 * entry of the matching group's sub-items, and GetSubControlsAsFlatList returns both groups joined
 * into one list.
 */
using System;
using System.Collections.Generic;

namespace TouchDesigner.Models
{
    [Serializable]
    public class TouchPageLinkMenuItem : TouchPageControlItem
    {
        private byte linkMenuOrientation;
        private byte linkMenuButtonCount;
        private byte linkMenuBarOpenStateOnPageLoad;
        private List<TouchPageLinkMenuSubItem> touchPageLinkMenu0Items;
        private List<TouchPageLinkMenuSubItem> touchPageLinkMenu1Items;

        public override ViewModels.ControlItemType ControlModelType => ViewModels.ControlItemType.ControlItemLinkMenu;

        public override int GetControlStateBgImagesMaxCount()
        {
            return 0;
        }

        public override bool HasSubControlWithImages()
        {
            // Returns true because the sub-items in both lists carry their own image-and-text
            // entries.
            return true;
        }

        public byte LinkMenuOrientation { get => linkMenuOrientation; set => SetProperty(ref linkMenuOrientation, value); }
        public byte LinkMenuButtonCount { get => linkMenuButtonCount; set => SetProperty(ref linkMenuButtonCount, value); }
        public byte LinkMenuBarOpenStateOnPageLoad { get => linkMenuBarOpenStateOnPageLoad; set => SetProperty(ref linkMenuBarOpenStateOnPageLoad, value); }

        public List<TouchPageLinkMenuSubItem> TouchPageLinkMenu0Items { get => touchPageLinkMenu0Items; set => SetProperty(ref touchPageLinkMenu0Items, value); }
        public List<TouchPageLinkMenuSubItem> TouchPageLinkMenu1Items { get => touchPageLinkMenu1Items; set => SetProperty(ref touchPageLinkMenu1Items, value); }

        public TouchPageLinkMenuItem()
        {
            DimX = 75;
            DimY = 75;
        }

        public TouchPageLinkMenuItem(uint dataFormat, uint scanMode) : base(dataFormat, scanMode)
        {
            DimX = 75;
            DimY = 75;
        }

        /// <summary>
        /// A minimum below 3 is raised to 3 and a maximum below the minimum is raised to match it,
        /// so arguments 1 and 2 become a window of 3 to 3. Only index 0 or 1 is accepted, any other
        /// throws ArgumentException, and the chosen list must not be null.
        /// </summary>
        private void FixMinMaxSubMenutItems(int subMenuIndex, int minSubItemCount, int maxSubItemCount)
        {
            if (minSubItemCount < 3) minSubItemCount = 3;
            if (maxSubItemCount < minSubItemCount) maxSubItemCount = minSubItemCount;

            TouchPageLinkMenuSubItem newLinkMenuSubItem = null;
            List<TouchPageLinkMenuSubItem> actSubmenuList;

            if (subMenuIndex == 0)
                actSubmenuList = TouchPageLinkMenu0Items;
            else if (subMenuIndex == 1)
                actSubmenuList = TouchPageLinkMenu1Items;
            else
                throw new ArgumentException();

            // Padding appends new sub-items built with format 0 and scan mode 0 and then
            // initialised, so a list of 1 with minimum 3 gets 2 new items. Trimming removes from
            // the end, so with 20 items and maximum 16 the last 4 are dropped.
            if (minSubItemCount > actSubmenuList.Count)
            {
                var addCount = minSubItemCount - actSubmenuList.Count;
                for (int i = 0; i < addCount; i++)
                {
                    newLinkMenuSubItem = new TouchPageLinkMenuSubItem(0u, 0u);
                    newLinkMenuSubItem.Init();
                    actSubmenuList.Add(newLinkMenuSubItem);
                }
            }
            else if (actSubmenuList.Count > maxSubItemCount)
            {
                var removeCount = actSubmenuList.Count - maxSubItemCount;
                actSubmenuList.RemoveRange(maxSubItemCount, removeCount);
            }
        }

        public override TouchPageItem Init()
        {
            base.Init();

            // The lists must exist before FixMinMaxSubMenutItems reads their Count; Init replaces
            // any earlier lists with empty ones.
            touchPageLinkMenu0Items = new List<TouchPageLinkMenuSubItem>();
            touchPageLinkMenu1Items = new List<TouchPageLinkMenuSubItem>();

            LinkMenuOrientation = 0;
            LinkMenuButtonCount = 3;
            LinkMenuBarOpenStateOnPageLoad = 0;

            // Fills each empty list with three sub-items, which matches the default button count
            // of 3.
            FixMinMaxSubMenutItems(0, 3, 16);
            FixMinMaxSubMenutItems(1, 3, 16);
            return this;
        }

        public override TouchPageItem PostInit()
        {
            // PostInit only pads or trims the existing lists, so both must be non-null; lists
            // above 16 lose their extra items and lists below 3 are padded.
            base.PostInit();
            FixMinMaxSubMenutItems(0, 3, 16);
            FixMinMaxSubMenutItems(1, 3, 16);
            return this;
        }

        public override void UpdateImageAndTextInfoAll(int srcIndex, TouchPageControlItem srcItem)
        {
            ControlImageAndTextInfo srcCtrlImageAndTextInfo = null;
            // Nothing changes when the source has no entries or srcIndex is out of range, so a bad
            // index is ignored rather than thrown.
            if (srcItem == null || srcItem.ImageAndTextInfoList == null || srcItem.ImageAndTextInfoList.Count == 0)
                return;

            if (srcIndex < 0 || srcIndex >= srcItem.ImageAndTextInfoList.Count)
                return;

            srcCtrlImageAndTextInfo = srcItem.ImageAndTextInfoList[srcIndex];

            if (srcCtrlImageAndTextInfo == null) return;

            // The group is chosen by the source item's MenuGroupId: 1 selects list 1 and any other
            // value selects list 0.
            List<TouchPageLinkMenuSubItem> myLinkSubmenu = TouchPageLinkMenu0Items;
            if (srcItem.MenuGroupId == 1)
                myLinkSubmenu = TouchPageLinkMenu1Items;
            if (myLinkSubmenu == null || myLinkSubmenu.Count == 0)
                return;

            int maxImagesCount;
            foreach (var myMenuSubItem in myLinkSubmenu)
            {
                maxImagesCount = 0;
                if (myMenuSubItem != null && myMenuSubItem.ImageAndTextInfoList != null)
                    maxImagesCount = myMenuSubItem.ImageAndTextInfoList.Count;

                // Every entry slot of every sub-item is overwritten. An empty slot gets
                // Helper.ClassCopy.DeepClone of the source, and an existing entry is updated in
                // place through Assign, so the entry objects already in the list stay the same
                // instances.
                for (int i = 0; i < maxImagesCount; i++)
                {
                    if (myMenuSubItem.ImageAndTextInfoList[i] == null)
                    {
                        myMenuSubItem.ImageAndTextInfoList[i] = Helper.ClassCopy.DeepClone(srcCtrlImageAndTextInfo);
                    }
                    else
                    {
                        myMenuSubItem.ImageAndTextInfoList[i].Assign(srcCtrlImageAndTextInfo);
                    }
                }

            }
        }

        public override List<TouchPageControlItem> GetSubControlsAsFlatList()
        {
            List<TouchPageControlItem> result = null;
            if ((TouchPageLinkMenu0Items != null && TouchPageLinkMenu0Items.Count > 0) || (TouchPageLinkMenu1Items != null && TouchPageLinkMenu1Items.Count > 0))
                result = new List<TouchPageControlItem>();

            // With both lists empty or null there is nothing to add.
            if (result == null)
                return null;

            // Group 0 items come before group 1 items in the result, and a null list is skipped
            // while the other is still added.
            if (TouchPageLinkMenu0Items != null)
                result.AddRange(TouchPageLinkMenu0Items);

            if (TouchPageLinkMenu1Items != null)
                result.AddRange(TouchPageLinkMenu1Items);

            return result;
        }

        /// <summary>
        /// This methods sync TouchPageLinkMenu0Items and TouchPageLinkMenu1Items with property LinkMenuButtonCount.
        /// It has to be called every timen if LinkMenuButtonCount is modified.
        /// </summary>
        public void UpdateSubItemsCount()
        {
            // The default window is 3 to 16. A button count inside it collapses the window to that
            // count, so 5 makes both lists exactly 5 long, while 2 or 20 only keeps them within 3
            // to 16.
            int defaultMinSubItemCount = 3;
            int defaultMaxSubItemCount = 16;
            if (this.LinkMenuButtonCount >= defaultMinSubItemCount && this.LinkMenuButtonCount <= defaultMaxSubItemCount)
            {
                defaultMaxSubItemCount = defaultMinSubItemCount = this.LinkMenuButtonCount;
            }
            FixMinMaxSubMenutItems(0, defaultMinSubItemCount, defaultMaxSubItemCount);
            FixMinMaxSubMenutItems(1, defaultMinSubItemCount, defaultMaxSubItemCount);
        }
    }
}
