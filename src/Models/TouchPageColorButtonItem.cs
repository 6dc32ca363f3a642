/*
 * Models a colour button on a touch page with a palette type, a palette colour number, a touch
 * mode, a fixed colour name, a save-colour flag and extra bytes plus a colour name. Setting
 * PaletteType resets related values. Type 0 and any type above 3 set SaveColorEnabled to 0, and
 * the types above 3 also zero the stored palette colour number. Init picks type 255, so a new
 * button starts with both the save flag and the colour number at zero.
 */
using System;

namespace TouchDesigner.Models
{
    [Serializable]
    public class TouchPageColorButtonItem : TouchPageControlItem
    {
        private byte paletteType;
        private byte paletteColorNo;
        private byte touchMode;
        private string fixedColorName;
        private byte saveColorEnabled;
        private byte sp_page_mode = 0;
        private byte sp_param1 = 0;
        private byte sp_param2 = 0;
        private byte sp_param3 = 0;
        private string sp_colorname;

        public override ViewModels.ControlItemType ControlModelType => ViewModels.ControlItemType.ControlItemColorButton;

        public override int GetControlStateBgImagesMaxCount()
        {
            return 0;
        }

        public override bool HasSubControlWithImages()
        {
            return false;
        }

        public byte PaletteType
        {
            get => paletteType;
            set
            {
                SetProperty(ref paletteType, value);
                // Types 1 to 3 keep the current save flag and colour number; 255, as set by Init,
                // falls to the default branch.
                switch (PaletteType)
                {
                    case 0:
                        SaveColorEnabled = 0;
                        break;
                    case 1:
                    case 2:
                    case 3:
                        break;
                    default:
                        SaveColorEnabled = 0;
                        // Writes the field directly, because the PaletteColorNo setter clamps to 1
                        // to 48 and could not store 0.
                        paletteColorNo = 0;
                        break;
                }
            }
        }

        public byte PaletteColorNo
        {
            get => paletteColorNo;
            set
            {
                // Out-of-range values are clamped, not rejected: 0 is stored as 1 and 60 as 48.
                if (value < 1) value = 1;
                if (value > 48) value = 48;

                if (value < 1 || value > 48)
                {
                    throw new ArgumentException(Validation.ValidationHelper.BuildMinMaxViolationHint((byte)1, (byte)48));
                }

                SetProperty(ref paletteColorNo, value);
            }
        }

        public byte TouchMode { get => touchMode; set => SetProperty(ref touchMode, value); }

        public string FixedColorName
        {
            get => fixedColorName;
            set
            {
                // The incoming text is converted by ColorHelper.HexStringToWpfColorString before
                // storing, so the property holds the converted form rather than the raw value.
                var fixedColorName1 = Helper.ColorHelper.HexStringToWpfColorString(value, false);
                SetProperty(ref fixedColorName, fixedColorName1);
            }
        }

        public byte SaveColorEnabled { get => saveColorEnabled; set => SetProperty(ref saveColorEnabled, value); }

        public byte Sp_page_mode { get => sp_page_mode; set => SetProperty(ref sp_page_mode, value); }
        public byte Sp_param1 { get => sp_param1; set => SetProperty(ref sp_param1, value); }
        public byte Sp_param2 { get => sp_param2; set => SetProperty(ref sp_param2, value); }
        public byte Sp_param3 { get => sp_param3; set => SetProperty(ref sp_param3, value); }
        public string Sp_colorname { get => sp_colorname; set => SetProperty(ref sp_colorname, value); }
        public TouchPageColorButtonItem()
        {
            DimX = 100;
            DimY = 100;
        }

        public TouchPageColorButtonItem(uint dataFormat, uint scanMode) : base(dataFormat, scanMode)
        {
            DimX = 100;
            DimY = 100;
            // Only this constructor creates MarkerParams, from the given data format and scan
            // mode.
            StatusMarkerParams = new MarkerParams(dataFormat, scanMode);
        }

        public override TouchPageItem Init()
        {
            base.Init();
            PaletteType = 255;
            // Set on the field after PaletteType, since going through the setter would clamp 0 up
            // to 1.
            paletteColorNo = 0;
            TouchMode = 0;
            FixedColorName = "Black";
            SaveColorEnabled = 0;
            Sp_page_mode = 0;
            Sp_param1 = 0;
            Sp_param2 = 0;
            Sp_param3 = 0;
            Sp_colorname = "Black";
            return this;
        }
    }
}
