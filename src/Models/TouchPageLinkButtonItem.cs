/*
 * Link button control with two link page numbers, an optional numeric password and four byte
 * parameters. It allows two state entries, so Init creates two image and text slots. Its type
 * falls into the button group of the base marker defaults. Setting Password also sets UsePassword.
 */
using System;
using System.Xml.Serialization;
using TouchDesigner.Helper;
using TouchDesigner.ViewModels;

namespace TouchDesigner.Models
{
    [Serializable]
    public class TouchPageLinkButtonItem : TouchPageControlItem
    {
        private int linkPageNo0;
        private int linkPageNo1;
        private bool usePassword;
        private uint password;
        private byte sp_page_mode;
        private byte sp_page_nr_rm_off;
        private byte sp_page_nr_rm_on;
        private byte sp_param_1;

        public override ControlItemType ControlModelType
        {
            get { return ControlItemType.ControlItemLinkButton; }
        }
        /// <summary>
        /// Two state entries. Init creates this many slots, and UpdateImageAndTextInfoAll touches
        /// at most this many.
        /// </summary>
        public override int GetControlStateBgImagesMaxCount()
        {
            return 2;
        }
        public override bool HasSubControlWithImages()
        {
            return false;
        }
        public int LinkPageNo0
        {
            get { return linkPageNo0; }
            set { SetProperty(ref linkPageNo0, value); }
        }
        public int LinkPageNo1
        {
            get { return linkPageNo1; }
            set { SetProperty(ref linkPageNo1, value); }
        }
        public bool UsePassword
        {
            get { return usePassword; }
            set { SetProperty(ref usePassword, value); }
        }
        /// <summary>
        /// Password of type uint, max 9999
        /// </summary>
        public uint Password
        {
            get { return password; }
            set
            {
                // The validator receives the range 0 to 9999, 4 digits and the old value, and may
                // change value by reference. When it returns false, nothing is stored and
                // UsePassword keeps its state.
                if (FieldMaskHelper.ValidNumericPasswordWithOverride(0, 9999, 4, password, ref value))
                {
                    SetProperty(ref password, value);
                    // A stored non-zero password turns UsePassword on and 0 turns it off; for
                    // example, 1234 gives true and 0 gives false. This runs after SetProperty, so
                    // listeners see the password change first.
                    if (value > 0)
                    {
                        UsePassword = true;
                    }
                    else
                    {
                        UsePassword = false;
                    }
                }
            }
        }
        public byte Sp_page_mode
        {
            get { return sp_page_mode; }
            set { SetProperty(ref sp_page_mode, value); }
        }
        public byte Sp_page_nr_rm_off
        {
            get { return sp_page_nr_rm_off; }
            set { SetProperty(ref sp_page_nr_rm_off, value); }
        }
        public byte Sp_page_nr_rm_on
        {
            get { return sp_page_nr_rm_on; }
            set { SetProperty(ref sp_page_nr_rm_on, value); }
        }
        public byte Sp_param_1
        {
            get { return sp_param_1; }
            set { SetProperty(ref sp_param_1, value); }
        }

        public TouchPageLinkButtonItem() : base()
        {
            // Both link page numbers start at 255 in either constructor.
            LinkPageNo0 = 255;
            LinkPageNo1 = 255;
            UsePassword = false;
            DimX = 100;
            DimY = 100;
        }

        /// <summary>
        /// The base constructor creates StatusMarkerParams, which Init needs in order to set the
        /// button marker defaults.
        /// </summary>
        public TouchPageLinkButtonItem(uint dataFormat, uint scanMode) : base(dataFormat, scanMode)
        {
            LinkPageNo0 = 255;
            LinkPageNo1 = 255;
            UsePassword = false;
            //to adjust item props
            DimX = 100;
            DimY = 100;
        }
    }
}
