using System;
using System.Xml.Serialization;
using TouchDesigner.Models;


namespace TouchDesigner.UndoRedo
{
    //
    // This class holds informations about a single change
    // inside the loaded project.
    // It can represent a page or item - in case of an item
    // the member UniquePageId also holds an significant meaning.
    //
    public class ChangeInfo
    {
        private int                 _rootParentId = int.MaxValue;
        private int                 _uniqueObjectId = int.MaxValue;
        private int                 _uniqueParentId = int.MaxValue;
        private PageContainer       _page;
        private TouchPageItem       _item;
        private UndoRedoChangeType  _changeType;

        public int UniquePageId
        {
            get { return _rootParentId; }
            set { _rootParentId = value; }
        }
        // Only valid if changed object is an item
        public int UniqueObjectId
        {
            get { return _uniqueObjectId; }
            set { _uniqueObjectId = value; }
        }
        public int UniqueParentId
        {
            get { return _uniqueParentId; }
            set { _uniqueParentId = value; }
        }
        // Only valid of changed object is a page
        public PageContainer Page
        {
            get { return _page; }
            set { _page = value; }
        }
        public UndoRedoChangeType ChangeType
        {
            get { return _changeType; }
            set { _changeType = value; }
        }
        // Only valid if changed object is an item
        public TouchPageItem Item
        {
            get { return _item; }
            set { _item = value; }
        }

        internal ChangeInfo(PageContainer page, UndoRedoChangeType changeType)
        {
            // Page changes fill the page id; UniqueObjectId stays unset.
            this.UniquePageId = page.UniqueId;
            this.Page = page;
            this.ChangeType = changeType;
        }
        /// <summary>
        /// pageId is given separately because the item does not carry it here; UniqueParentId is
        /// never set by either constructor.
        /// </summary>
        internal ChangeInfo(TouchPageItem item, int pageId, UndoRedoChangeType changeType)
        {
            this.UniquePageId = pageId;
            this.UniqueObjectId = item.UniqueId;
            this.Item = item;
            this.ChangeType = changeType;
        }
        internal Boolean IsPageInstanceChange()
        {
            // An entry holding both a page and an item counts only as an item change.
            if (this.Page != null && this.Item == null)
                return true;
            return false;
        }
        internal Boolean IsItemInstanceChange()
        {
            if (this.Item != null)
                return true;
            return false;
        }


        /// <summary>
        /// Resets to the same state as a new instance, with the ids back to MaxValue and the type
        /// back to NoChange.
        /// </summary>
        internal void Clear()
        {
            _rootParentId = int.MaxValue;
            _uniqueObjectId = int.MaxValue;
            _uniqueParentId = int.MaxValue;
            _page = null;
            _item = null;
            this._changeType = UndoRedoChangeType.NoChange;
        }
    }
}
