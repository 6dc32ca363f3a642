/*
 * Control item that stores a target page number and a four-digit numeric value whose setter also
 * switches UsePassword. Both constructors apply the same defaults; the second also passes a data
 * format and scan mode to the base item.
 */
using System;
using System.Xml.Serialization;

using TouchDesigner.ViewModels;
using TouchDesigner.Helper;
using TouchDesigner.ViewModelCore;

namespace TouchDesigner.Models
{
    [Serializable]
    public class TouchPageLinkMenuSubItem : TouchPageControlItem
    {
        private int linkPageNo;
        private Boolean usePassword;
        private UInt32 password;

        #region Properties

        public override ControlItemType ControlModelType
        {
            get { return ControlItemType.ControlItemLinkMenuSubItem; }
        }

        public override int GetControlStateBgImagesMaxCount()
        {
            return 2;
        }

        public override bool HasSubControlWithImages()
        {
            return false;
        }

        public int LinkPageNo
        {
            get { return linkPageNo; }
            set { SetProperty(ref linkPageNo, value); }
        }

        public Boolean UsePassword
        {
            get { return usePassword; }
            set { SetProperty(ref usePassword, value); }
        }

        public UInt32 Password
        {
            get { return password; }
            set
            {
                // The helper may adjust value by ref before it is stored, and a rejected value
                // changes neither field. After storing, UsePassword follows the value: any
                // non-zero value turns it on and 0 turns it off, so UsePassword set on its own is
                // overwritten by the next Password assignment.
                if( FieldMaskHelper.ValidNumericPasswordWithOverride(0u, 9999u, 4, password, ref value) )
                { 
                    SetProperty(ref password, value);

                    if( value > 0 )
                    { UsePassword = true; }
                    else
                    { UsePassword = false; }
                }
            }
        }

        #endregion Properties


        #region Constructor
        
        public TouchPageLinkMenuSubItem() 
            : base()
        {
            // 255 is outside the page numbers 0–254 that Project uses, and Project.GetPageByNo
            // returns null for it.
            LinkPageNo      = 255;
            UsePassword     = false;
            DimX            = 75;
            DimY            = 75;
        }

        public TouchPageLinkMenuSubItem(UInt32 dataFormat, UInt32 scanMode) : base(dataFormat, scanMode)
        {
            LinkPageNo      = 255;
            UsePassword     = false;
            DimX            = 75;
            DimY            = 75;
        }

        #endregion Constructor
 
    }
}
