/*
 * Models a colour edit control on a touch page: a display mode, the dialog palette it uses, a
 * description text and extra bytes with a colour name, none of which are checked when set. It has
 * no per-state background images and no sub-controls with images. Init resets the modes and extra
 * values after base.Init and sets the extra colour name to Black, but leaves DescText as it was.
 */
using System;

namespace TouchDesigner.Models
{
    [Serializable]
    public class TouchPageColorEditItem : TouchPageControlItem
    {
        private byte displayMode;
        private byte usedDialogPalette;

        private string descText;
        private byte sp_page_mode = 0;
        private byte sp_param1 = 0;
        private byte sp_param2 = 0;
        private byte sp_param3 = 0;
        private string sp_colorname;

        public override ViewModels.ControlItemType ControlModelType => ViewModels.ControlItemType.ControlItemColorEdit;

        public override int GetControlStateBgImagesMaxCount()
        {
            return 0;
        }

        public override bool HasSubControlWithImages()
        {
            return false;
        }

        public byte DisplayMode { get => displayMode; set => SetProperty(ref displayMode, value); }
        public byte UsedDialogPalette { get => usedDialogPalette; set => SetProperty(ref usedDialogPalette, value); }

        public string DescText { get => descText; set => SetProperty(ref descText, value); }

        public byte Sp_page_mode { get => sp_page_mode; set => SetProperty(ref sp_page_mode, value); }
        public byte Sp_param1 { get => sp_param1; set => SetProperty(ref sp_param1, value); }
        public byte Sp_param2 { get => sp_param2; set => SetProperty(ref sp_param2, value); }
        public byte Sp_param3 { get => sp_param3; set => SetProperty(ref sp_param3, value); }
        public string Sp_colorname { get => sp_colorname; set => SetProperty(ref sp_colorname, value); }
        public TouchPageColorEditItem()
        {
            DimX = 100;
            DimY = 100;
        }

        public TouchPageColorEditItem(uint dataFormat, uint scanMode) : base(dataFormat, scanMode)
        {
            DimX = 100;
            DimY = 100;
            // Only the two-argument constructor builds MarkerParams, from the given data format
            // and scan mode; the parameterless one leaves StatusMarkerParams unset here.
            StatusMarkerParams = new MarkerParams(dataFormat, scanMode);
        }

        public override TouchPageItem Init()
        {
            // base.Init runs first, so the values assigned below are the ones left afterwards.
            base.Init();
            DisplayMode = 0;
            UsedDialogPalette = 0;
            Sp_page_mode = 0;
            Sp_param1 = 0;
            Sp_param2 = 0;
            Sp_param3 = 0;
            Sp_colorname = "Black";
            return this;
        }
    }
}
