/*
 * Models a bargraph control on a touch page: a valid range, underflow and overflow limits, three
 * colour names, an orientation byte and four extra bytes. The valid-range bounds are tied to the
 * data format of StatusMarkerParams. Each bound setter asks ValidateAndUpdateInputRange whether
 * the value fits that format's range and silently drops it if not, while UpdateInputRange
 * overwrites both bounds with the format's full range. Init fills defaults, and PostInit
 * subscribes the marker change handler, as the two-argument constructor also does; the
 * parameterless constructor creates no MarkerParams.
 */
using System;

namespace TouchDesigner.Models
{
    [Serializable]
    public class TouchPageBargraphItem : TouchPageControlItem
    {
        private long _validRangeMinValue;
        private long _validRangeMaxValue;
        private int _underFlowMinValue;
        private int _overFlowMaxValue;
        private string _underFlowColorName;
        private string _validColorName;
        private string _overFlowColorName;
        private byte _bargraphOrientation;

        /// <summary>
        /// These four bytes start at zero, and Init sets them back to zero; apart from that only
        /// their own setters change them.
        /// </summary>
        private byte sp_page_mode = 0;
        private byte sp_com_fix = 0;
        private byte sp_Reserve_A = 0;
        private byte sp_Reserve_B = 0;

        public override ViewModels.ControlItemType ControlModelType => ViewModels.ControlItemType.ControlItemBargraph;

        /// <summary>
        /// A bargraph uses no per-state background images, so the maximum count is zero.
        /// </summary>
        public override int GetControlStateBgImagesMaxCount()
        {
            return 0;
        }

        public override bool HasSubControlWithImages()
        {
            return false;
        }

        public long ValidRangeMinValue
        {
            get => _validRangeMinValue;
            // A value that fails ValidateAndUpdateInputRange is dropped without an exception and
            // the property keeps its old value; with data format 5 listed in
            // MarkerDataFormatOptions, 300 is ignored while 200 is stored.
            set
            {
                // Reads StatusMarkerParams.DataFormat, so the marker parameters must exist before
                // this property is set.
                bool validated = ValidateAndUpdateInputRange(value, true);
                if (validated)
                    SetProperty(ref _validRangeMinValue, value);
            }
        }

        public long ValidRangeMaxValue
        {
            get => _validRangeMaxValue;
            set
            {
                // The maximum is checked only against the format's range, the same way as the
                // minimum; no ordering between the two bounds is enforced here.
                var validated = ValidateAndUpdateInputRange(value, false);
                if (validated)
                    SetProperty(ref _validRangeMaxValue, value);
            }
        }

        public int UnderFlowMinValue
        {
            get => _underFlowMinValue;
            // The underflow and overflow limits are plain ints, stored without any range check.
            set => SetProperty(ref _underFlowMinValue, value);
        }

        public int OverFlowMaxValue
        {
            get => _overFlowMaxValue;
            set => SetProperty(ref _overFlowMaxValue, value);
        }

        public string UnderFlowColorName
        {
            get => _underFlowColorName;
            set => SetProperty(ref _underFlowColorName, value);
        }

        public string ValidColorName
        {
            get => _validColorName;
            set => SetProperty(ref _validColorName, value);
        }

        public string OverFlowColorName
        {
            get => _overFlowColorName;
            set => SetProperty(ref _overFlowColorName, value);
        }

        public byte BargraphOrientation
        {
            get => _bargraphOrientation;
            set => SetProperty(ref _bargraphOrientation, value);
        }

        public byte Sp_page_mode { get => sp_page_mode; set => SetProperty(ref sp_page_mode, value); }
        public byte Sp_com_fix { get => sp_com_fix; set => SetProperty(ref sp_com_fix, value); }
        public byte Sp_Reserve_A { get => sp_Reserve_A; set => SetProperty(ref sp_Reserve_A, value); }
        public byte Sp_Reserve_B { get => sp_Reserve_B; set => SetProperty(ref sp_Reserve_B, value); }

        public TouchPageBargraphItem()
        {
            // Orientation 2 and a 10 by 200 size are the defaults; this constructor creates no
            // MarkerParams.
            BargraphOrientation = 2;
            DimX = 10;
            DimY = 200;
        }

        public TouchPageBargraphItem(uint dataFormat, uint scanMode) : base(dataFormat, scanMode)
        {
            BargraphOrientation = 2;
            DimX = 10;
            DimY = 200;

            // The bargraph builds its own MarkerParams from the given format and scan mode and
            // subscribes to it, so changes to it reach MarkerParams_PropertyChanged.
            StatusMarkerParams = new MarkerParams(dataFormat, scanMode);
            if (StatusMarkerParams != null)
                StatusMarkerParams.PropertyChanged += MarkerParams_PropertyChanged;
        }

        public override TouchPageItem Init()
        {
            // base.Init runs first, so the values assigned below are the ones that remain
            // afterwards.
            base.Init();

            // These go through the validating setters, so each bound is stored only if it fits the
            // current data format; with format 0, whose range is 0 to 0, the default 255 is
            // dropped and the maximum keeps its previous value.
            ValidRangeMinValue = 0;
            ValidRangeMaxValue = 255;
            UnderFlowMinValue = -100000;
            OverFlowMaxValue = 100000;
            UnderFlowColorName = "Yellow";
            ValidColorName = "Green";
            OverFlowColorName = "Red";

            // Written to the fields rather than through the setters, so no SetProperty call
            // happens for these four.
            sp_page_mode = 0;
            sp_com_fix = 0;
            sp_Reserve_A = 0;
            sp_Reserve_B = 0;
            return this;
        }

        public override TouchPageItem PostInit()
        {
            // Attaches the change handler to whatever MarkerParams the item holds at this point; a
            // null StatusMarkerParams is skipped.
            if (StatusMarkerParams != null)
                StatusMarkerParams.PropertyChanged += MarkerParams_PropertyChanged;
            return this;
        }

        /// <summary>
        /// This method is a reactive method (does not update the models automatically)
        /// </summary>
        public bool ValidateAndUpdateInputRange(long value, bool verifyMinValue)
        {
            // Starts as true and turns false only when the format is unknown or the value lies
            // outside the range.
            bool result = true;

            // A format missing from MarkerDataFormatOptions skips the switch and yields false, so
            // every value is rejected for that format.
            if (ViewModels.Globals.MarkerDataFormatOptions.TryGetValue(StatusMarkerParams.DataFormat, out string str))
            {
                long minRange;
                long maxRange;

                // Maps each data format code to the inclusive range its values may take; codes 12
                // to 14 share 0 to 255, and code 10 needs a long because 4294967295 is larger than
                // int.MaxValue.
                switch (StatusMarkerParams.DataFormat)
                {
                    case 0:
                        minRange = 0;
                        maxRange = 0;
                        break;
                    case 1:
                        minRange = 0;
                        maxRange = 1;
                        break;
                    case 2:
                        minRange = 0;
                        maxRange = 3;
                        break;
                    case 3:
                        minRange = 0;
                        maxRange = 7;
                        break;
                    case 4:
                        minRange = 0;
                        maxRange = 15;
                        break;
                    case 5:
                        minRange = 0;
                        maxRange = 255;
                        break;
                    case 6:
                        minRange = -128;
                        maxRange = 127;
                        break;
                    case 7:
                        minRange = 0;
                        maxRange = 65535;
                        break;
                    case 8:
                        minRange = -32768;
                        maxRange = 32767;
                        break;
                    case 9:
                        minRange = 0;
                        maxRange = 16777215;
                        break;
                    case 10:
                        minRange = 0;
                        maxRange = 4294967295L;
                        break;
                    case 11:
                        minRange = int.MinValue;
                        maxRange = int.MaxValue;
                        break;
                    case 12:
                    case 13:
                    case 14:
                        minRange = 0;
                        maxRange = 255;
                        break;

                    // A format that MarkerDataFormatOptions lists but this switch does not cover
                    // throws instead of returning false.
                    default:
                        throw new ArgumentException("Unhandled data format");
                }

                // Both branches apply the same inclusive test, so minimum and maximum candidates
                // are judged alike; for format 6, -128 and 127 pass while -129 fails.
                if (verifyMinValue)
                {
                    if (value < minRange || value > maxRange)
                        result = false;
                }
                else
                {
                    if (value < minRange || value > maxRange)
                        result = false;
                }
            }
            else
            {
                result = false;
            }

            return result;
        }

        public override void UpdateInputRange()
        {

            // Unlike the setters, this replaces both bounds with the full range of the current
            // format, whatever they held before; an unknown format leaves them unchanged.
            if (ViewModels.Globals.MarkerDataFormatOptions.TryGetValue(StatusMarkerParams.DataFormat, out string str))
            {
                long minRange;
                long maxRange;

                switch (StatusMarkerParams.DataFormat)
                {
                    case 0:
                        minRange = 0;
                        maxRange = 0;
                        break;
                    case 1:
                        minRange = 0;
                        maxRange = 1;
                        break;
                    case 2:
                        minRange = 0;
                        maxRange = 3;
                        break;
                    case 3:
                        minRange = 0;
                        maxRange = 7;
                        break;
                    case 4:
                        minRange = 0;
                        maxRange = 15;
                        break;
                    case 5:
                        minRange = 0;
                        maxRange = 255;
                        break;
                    case 6:
                        minRange = -128;
                        maxRange = 127;
                        break;
                    case 7:
                        minRange = 0;
                        maxRange = 65535;
                        break;
                    case 8:
                        minRange = -32768;
                        maxRange = 32767;
                        break;
                    case 9:
                        minRange = 0;
                        maxRange = 16777215;
                        break;
                    case 10:
                        minRange = 0;
                        maxRange = 4294967295L;
                        break;
                    case 11:
                        minRange = int.MinValue;
                        maxRange = int.MaxValue;
                        break;
                    case 12:
                    case 13:
                    case 14:
                        minRange = 0;
                        maxRange = 255;
                        break;

                    default:
                        throw new ArgumentException("Unhandled data format");
                }
                // The fields are written directly, so the new range is stored without passing
                // through ValidateAndUpdateInputRange, and then both property names are raised so
                // listeners learn of both changes.
                _validRangeMaxValue = maxRange;
                _validRangeMinValue = minRange;
                RaisePropertyChanged("ValidRangeMaxValue");
                RaisePropertyChanged("ValidRangeMinValue");
            }
        }
    }
}
