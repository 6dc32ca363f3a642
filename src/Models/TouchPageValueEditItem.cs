/*
 * A serializable touch-page model for a numeric value-edit control, holding text placement,
 * display options, eight set points, up/down step sizes and a source value range. Each property
 * setter goes through SetProperty, except the range bounds, which first pass
 * ValidateAndUpdateInputRange. That check, and UpdateInputRange, read
 * StatusMarkerParams.DataFormat, so StatusMarkerParams must be set before either bound is
 * assigned. Init fills the defaults. PostInit and the two-argument constructor subscribe
 * MarkerParams_PropertyChanged to the marker parameters.
 */
using System;
using System.Collections.Generic;
using TouchDesigner;
using TouchDesigner.Models;
using TouchDesigner.ViewModels;

namespace TouchDesigner.Models
{
    /////////////////////////////////////////////////////////////////////////////////
    // TouchPageValueEditItem
    /////////////////////////////////////////////////////////////////////////////////
    [Serializable()]
    public class TouchPageValueEditItem : TouchPageControlItem
    {
        // Overrides
        public override ControlItemType ControlModelType {
            get { return ControlItemType.ControlItemValueEdit; }
        }

        // Create Control subitems with image state information. Not required here.
        public override int GetControlStateBgImagesMaxCount()
        {
            return 0;
        }

        /// <summary>
        /// Returns false, so callers treat this control as having no image-bearing subcontrols.
        /// </summary>
        public override Boolean HasSubControlWithImages()
        {
            return false;
        }

        private int _textPosX = 0;
        public int TextPosX
        {
            get
            {
                return _textPosX;
            }

            set
            {
                SetProperty(ref _textPosX, value);
            }
        }

        private int _textPosY = 0;
        public int TextPosY
        {
            get
            {
                return _textPosY;
            }

            set
            {
                SetProperty(ref _textPosY, value);
            }
        }

        private long _srcValMin = 0;
        public long SrcValMin
        {
            get
            {
                return _srcValMin;
            }

            set
            {
                // An invalid value is dropped silently, with no notification. For example, with
                // DataFormat 5 (0..255) and SrcValMax 200, setting -1 or 250 is ignored and 150 is
                // stored.
                if (ValidateAndUpdateInputRange(value, verifyMinValue: true))
                {
                    SetProperty(ref _srcValMin, value);
                }
            }
        }

        private long _srcValMax = 0;
        public long SrcValMax
        {
            get
            {
                return _srcValMax;
            }

            set
            {
                // This is the mirror of the SrcValMin check: the value must not exceed the format
                // maximum and must not fall below the current SrcValMin.
                if (ValidateAndUpdateInputRange(value, verifyMinValue: false))
                {
                    SetProperty(ref _srcValMax, value);
                }
            }
        }

        
        /// <summary>
        /// The list is null until Init creates it or something assigns it.
        /// </summary>
        private List<SetPointParams> setPoints;

        public List<SetPointParams> SetPoints
        {
            get
            {
                return setPoints;
            }

            set
            {
                SetProperty(ref setPoints, value);
            }
        }

        private string unitText;

        public string UnitText
        {
            get
            {
                return unitText;
            }

            set
            {
                SetProperty(ref unitText, value);
            }
        }

        private string descText;
        public string DescText
        {
            get
            {
                return descText;
            }

            set
            {
                SetProperty(ref descText, value);
            }
        }

        private byte decimalPlaces;
        public byte DecimalPlaces
        {
            get
            {
                return decimalPlaces;
            }

            set
            {
                SetProperty(ref decimalPlaces, value);
            }
        }

        private byte displayMode;
        public byte DisplayMode
        {
            get
            {
                return displayMode;
            }

            set
            {
                SetProperty(ref displayMode, value);
            }
        }

        private byte textAlign;
        public byte TextAlign
        {
            get
            {
                return textAlign;
            }

            set
            {
                SetProperty(ref textAlign, value);
            }
        }

        private byte touchFontNo;
        public byte TouchFontNo
        {
            get
            {
                return touchFontNo;
            }

            set
            {
                SetProperty(ref touchFontNo, value);
            }
        }

        private byte showPlusSign;
        public byte ShowPlusSign
        {
            get
            {
                return showPlusSign;
            }

            set
            {
                SetProperty(ref showPlusSign, value);
            }
        }

        private byte displayFormat;
        public byte DisplayFormat
        {
            get
            {
                return displayFormat;
            }

            set
            {
                SetProperty(ref displayFormat, value);
            }
        }

        private byte leadingZeros;
        public byte LeadingZeros
        {
            get
            {
                return leadingZeros;
            }

            set
            {
                SetProperty(ref leadingZeros, value);
            }
        }

        private string textColorName;
        public string TextColorName
        {
            get
            {
                return textColorName;
            }

            set
            {
                SetProperty(ref textColorName, value);
            }
        }

        private byte spActivePairsCode;
        public byte SpActivePairsCode
        {
            get
            {
                return spActivePairsCode;
            }

            set
            {
                SetProperty(ref spActivePairsCode, value);
            }
        }

        private byte inputMode;
        public byte InputMode
        {
            get
            {
                return inputMode;
            }

            set
            {
                SetProperty(ref inputMode, value);
            }
        }

        /// <summary>
        /// These are the up/down step sizes, and Init sets them to 1, 1 and 5.
        /// </summary>
        private UInt16 stepUpdownBtFirst;
        public UInt16 StepUpdownBtFirst
        {
            get
            {
                return stepUpdownBtFirst;
            }

            set
            {
                SetProperty(ref stepUpdownBtFirst, value);
            }
        }

        private UInt16 stepUpdownBtSlow;
        public UInt16 StepUpdownBtSlow
        {
            get
            {
                return stepUpdownBtSlow;
            }

            set
            {
                SetProperty(ref stepUpdownBtSlow, value);
            }
        }

        private UInt16 stepUpdownBtFast;
        public UInt16 StepUpdownBtFast
        {
            get
            {
                return stepUpdownBtFast;
            }

            set
            {
                SetProperty(ref stepUpdownBtFast, value);
            }
        }


        /////////////////////////////////////////////////////////////////////////////////
        // Constructors
        /////////////////////////////////////////////////////////////////////////////////

        public TouchPageValueEditItem()
        {
            // StatusMarkerParams is not created here, so the range setters and UpdateInputRange
            // cannot run until it is assigned.
            DimX = 100;
            DimY = 100;
        }

        public TouchPageValueEditItem(UInt32 dataFormat, UInt32 scanMode)
        {
            // The marker parameters are built from the given data format and scan mode, and their
            // DataFormat is what drives the allowed source value range.
            StatusMarkerParams = new MarkerParams(dataFormat, scanMode);
            DimX = 100;
            DimY = 100;

            if (null != StatusMarkerParams)
                StatusMarkerParams.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(MarkerParams_PropertyChanged);
        }

        /////////////////////////////////////////////////////////////////////////////////
        // Init 
        /////////////////////////////////////////////////////////////////////////////////

        public override TouchPageItem Init()
        {
            // Base defaults are applied first, so the assignments below override any overlapping
            // values.
            base.Init();

            // An existing list is kept. Otherwise eight set points are created, with the first
            // constructor argument running from 1 to 8 and the other two at 0.
            if (null == SetPoints)
            {
                List<SetPointParams> aSPs = new List<SetPointParams>();
                for (int i = 0; i < 8; i++)
                {
                    aSPs.Add(new SetPointParams(i+1, 0, 0));
                }
                SetPoints = aSPs;
            }
            DimX = 100;
            DimY = 100;
            TextColorName = "#FFFFFFFF";
            TextAlign = 0;
            TouchFontNo = 5;
            // The text is centred by writing the backing fields directly, so no change
            // notification is raised. dimX 100 gives 50. Convert.ToInt32 rounds halves to even, so
            // 101 gives 50.5, which becomes 50.
            _textPosX = Convert.ToInt32(dimX/2d);
            _textPosY = Convert.ToInt32(dimY/2d);
            // The bounds are written to the fields to skip validation, which would otherwise need
            // StatusMarkerParams and a known format. This leaves 0..255 whatever the data format
            // is.
            _srcValMin = 0;
            _srcValMax = 255;
            stepUpdownBtFirst = 1;
            stepUpdownBtSlow = 1;
            stepUpdownBtFast = 5;
            return this;
        }

        public override TouchPageItem PostInit()
        {
            // Hooks the marker parameters' change event only when they exist, the same way the
            // two-argument constructor does.
            if (null != StatusMarkerParams)
                StatusMarkerParams.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(MarkerParams_PropertyChanged);
            return this;
        }

        /// <summary>
        /// Only checks and changes nothing. It returns false when DataFormat is not a key in
        /// Globals.MarkerDataFormatOptions, or when the value lies outside the allowed bound. It
        /// throws ArgumentException for a listed format outside codes 0 to 14.
        /// </summary>
        public Boolean ValidateAndUpdateInputRange(long value, Boolean verifyMinValue)
        {
            Boolean validInput = true;
            string val;
            if (Globals.MarkerDataFormatOptions.TryGetValue(StatusMarkerParams.DataFormat, out val))
            {
                long minRange, maxRange;
                // This maps each format code to an inclusive range, for example code 6 to
                // -128..127 and code 10 to 0..4294967295, which is why long is used. Codes 12 to
                // 14 share 0..255.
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
                        maxRange = 4294967295;
                        break;
                    case 11:
                        minRange = -2147483648;
                        maxRange = 2147483647;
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

                // A new minimum must be at least the format minimum and at most the current
                // maximum. A new maximum must be at most the format maximum and at least the
                // current minimum. Equal bounds are allowed, and with format 0 both must be 0.
                if (verifyMinValue)
                {
                    if (value < minRange)
                        validInput = false;

                    if (value > SrcValMax)
                        validInput = false;
                }
                else
                {
                    if (value > maxRange)
                        validInput = false;

                    if (value < SrcValMin)
                        validInput = false;
                }
            }
            else
            {
                // An unlisted format rejects every value, so neither bound can change until the
                // format is known.
                validInput = false;
            }

            return validInput;
        }

        /// <summary>
        /// Resets both bounds to the full range of the current data format, using the same table as
        /// ValidateAndUpdateInputRange. An unlisted format leaves the bounds untouched. A listed
        /// format outside codes 0 to 14 throws.
        /// </summary>
        public override void UpdateInputRange()
        {
            string format;
            if (Globals.MarkerDataFormatOptions.TryGetValue(StatusMarkerParams.DataFormat, out format))
            {
                long minRange, maxRange;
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
                        maxRange = 4294967295;
                        break;
                    case 11:
                        minRange = -2147483648;
                        maxRange = 2147483647;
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
                // The fields are written directly because the setters compare against each other.
                // For example, going from min 200 and max 65535 to format 6, the setter would
                // reject a max of 127 because it is below the current min of 200.
                _srcValMax = maxRange;
                _srcValMin = minRange;

                // These notifications are raised by hand because the field writes above bypass
                // SetProperty. Without them, anything bound to the bounds would show stale values.
                this.RaisePropertyChanged("SrcValMax");
                this.RaisePropertyChanged("SrcValMin");
                
            }
    
        }


    }
}
