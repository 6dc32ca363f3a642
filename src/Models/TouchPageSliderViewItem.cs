/*
 * Control item whose dimensions follow its length, width and orientation, and whose two end values
 * are bounded by the data format of StatusMarkerParams. SliderLength, SliderWidth and Orientation
 * each rewrite DimX and DimY: length lies along DimY when vertical and along DimX otherwise. The
 * end-value setters ask ValidateAndUpdateInputRange, which maps the data format code to a min/max
 * pair. UpdateInputRange uses the same table to reset both ends to the full range.
 */
using System;
using System.Xml.Serialization;

using TouchDesigner.ViewModels;

namespace TouchDesigner.Models
{
    [Serializable]
    public class TouchPageSliderViewItem : TouchPageControlItem
    {
        /// <summary>
        /// Both values are kept as given; orientation decides which of DimX and DimY each one
        /// drives.
        /// </summary>
        private int sliderLength;
        private int sliderWidth;
        /// <summary>
        /// Only the property setters validate these; Init and UpdateInputRange write the fields
        /// directly.
        /// </summary>
        private long _topLeftVal;
        private long _bottomRightVal;
        private byte orientation;

        private byte sp_page_mode;
        private byte sp_com_fix;
        private byte sp_Reserve_A;
        private byte sp_Reserve_B;

        #region Properties

        public override ControlItemType ControlModelType
        {
            get { return ControlItemType.ControlItemSliderView; }
        }

        public override bool UseInternalFileOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Allows at most two background images per control state, against four for the button
        /// item.
        /// </summary>
        public override int GetControlStateBgImagesMaxCount()
        {
            return 2;
        }

        public override bool HasSubControlWithImages()
        {
            return false;
        }

        // Länge des Sliders
        public int SliderLength
        {
            get { return sliderLength; }
            set
            {
                SetProperty(ref sliderLength, value);
                
                // Example: when vertical, length 250 sets DimY = 250; in any other orientation the
                // same value sets DimX.
                if (orientation == (byte)SliderOrientation.Vertical)
                { base.DimY = sliderLength; }
                else
                { base.DimX = sliderLength; }
            }
        }
        
        // Breite des Sliders

        public int SliderWidth
        {
            get { return sliderWidth; }
            set
            {
                SetProperty(ref sliderWidth, value);

                if (orientation == (byte)SliderOrientation.Vertical)
                { base.DimX = sliderWidth; }
                else
                { base.DimY = sliderWidth; }
            }
        }

        public Byte Orientation
        {
            get { return orientation; }
            set
            {   
                // The field is written directly and the change raised by hand, so the event fires
                // even when the value is unchanged. Example: width 50 and length 250 become DimX
                // 250, DimY 50 on leaving vertical.
                this.orientation = value;
                if (value == (Byte)SliderOrientation.Vertical)
                {
                    DimX = sliderWidth;
                    DimY = sliderLength;
                }
                else
                {
                    DimX = sliderLength;
                    DimY = sliderWidth;
                }
                RaisePropertyChanged("Orientation");
            }
        }

        public Int64 TopLeftVal
        {
            get { return _topLeftVal; }
            set
            {
                // A value outside the current data format's range is dropped without an exception.
                // For example, with data format 6 (−128..127), 200 leaves TopLeftVal unchanged.
                if( ValidateAndUpdateInputRange( value, false) )
                { SetProperty(ref _topLeftVal, value); }
            }
        }

        public Int64 BottomRightVal
        {
            get { return _bottomRightVal; }
            set
            {
                if( ValidateAndUpdateInputRange( value, true) )
                { SetProperty(ref _bottomRightVal, value); }
            }
        }

        public byte Sp_page_mode
        {
            get { return sp_page_mode; }
            set { SetProperty(ref sp_page_mode, value); }
        }

        public byte Sp_com_fix
        {
            get { return sp_com_fix; }
            set { SetProperty(ref sp_com_fix, value); }
        }

        public byte Sp_Reserve_A
        {
            get { return sp_Reserve_A; }
            set { SetProperty(ref sp_Reserve_A, value); }
        }

        public byte Sp_Reserve_B
        {
            get { return sp_Reserve_B; }
            set { SetProperty(ref sp_Reserve_B, value); }
        }

        #endregion Properties


        #region Constructor

        public TouchPageSliderViewItem() 
            : base()
        {
            // The field is set before the size setters so they map width to DimX and length to
            // DimY, giving DimX 50 and DimY 250.
            orientation = (Byte)SliderOrientation.Vertical;

            this.SliderWidth        = 50;
            this.SliderLength       = 250;
        }

        public TouchPageSliderViewItem( UInt32 dataFormat, UInt32 scanMode ) : base( dataFormat, scanMode )
        {
            orientation = (Byte)SliderOrientation.Vertical;

            this.SliderWidth = 50;
            this.SliderLength = 250;

            // This constructor creates its own MarkerParams for the given format and scan mode and
            // hooks MarkerParams_PropertyChanged to it.
            StatusMarkerParams = new MarkerParams( dataFormat, scanMode );
            if( null != StatusMarkerParams )
            {
                this.StatusMarkerParams.PropertyChanged += MarkerParams_PropertyChanged;
            }
        }
        #endregion Constructor


        #region Methods

        public override TouchPageItem Init()
        {
            base.Init();
            
            // These fields are written directly, without validation or notification. 0xFF and 0
            // are the ends of the range for data formats 5 and 12–14.
            _topLeftVal                     = 0xFF;
            _bottomRightVal                 = 0;

            sp_page_mode                    = 0;
            sp_com_fix                      = 0;
            sp_Reserve_A                    = 0;
            sp_Reserve_B                    = 0;
            
            return this;
        }

        public override TouchPageItem PostInit()
        {
            // Hooks MarkerParams_PropertyChanged to StatusMarkerParams when one exists.
            if( null != StatusMarkerParams )
            {
                this.StatusMarkerParams.PropertyChanged += MarkerParams_PropertyChanged;
            }

            return this;
        }

        /// <summary>
        /// Checks value against the inclusive min/max pair of StatusMarkerParams.DataFormat. A code
        /// missing from Globals.MarkerDataFormatOptions gives false; a code listed there but
        /// outside 0–14 throws ArgumentException. For example, with format 5, 0 and 255 pass and
        /// 256 fails.
        /// </summary>
        public Boolean ValidateAndUpdateInputRange(long value, Boolean verifyMinValue)
        {
            Boolean retCode = true;
            
            String key;
            if (TouchDesigner.ViewModels.Globals.MarkerDataFormatOptions.TryGetValue(StatusMarkerParams.DataFormat, out key))
            {
                long    MinIntValue,
                        MaxIntValue;

                switch (StatusMarkerParams.DataFormat)
                {
                    case 0:
                        { MinIntValue = 0; MaxIntValue = 0; } break;
                    case 1:
                        { MinIntValue = 0; MaxIntValue = 1; } break;
                    case 2:
                        { MinIntValue = 0; MaxIntValue = 3; } break;
                    case 3:
                        { MinIntValue = 0; MaxIntValue = 7; } break;
                    case 4:
                        { MinIntValue = 0; MaxIntValue = 15; } break;
                    case 5:
                        { MinIntValue = 0; MaxIntValue = 255; } break;
                    case 6:
                        { MinIntValue = -128; MaxIntValue = 127; } break;
                    case 7:
                        { MinIntValue = 0; MaxIntValue = 65535; } break;
                    case 8:
                        { MinIntValue = -32768; MaxIntValue = 32767; } break;
                    case 9:
                        { MinIntValue = 0; MaxIntValue = 16777215; } break;
                    case 10:
                        { MinIntValue = 0; MaxIntValue = 4294967295; } break;
                    case 11:
                        { MinIntValue = -2147483648; MaxIntValue = 2147483647; } break;
                    case 12:
                    case 13:
                    case 14:
                        { MinIntValue = 0; MaxIntValue = 255; } break;
                    default:
                        throw new ArgumentException("Unhandled data format");
                }
                if (verifyMinValue)
                {
                    if (value < MinIntValue || value > MaxIntValue)
                    { retCode = false; }
                }
                else
                {
                    if (value < MinIntValue || value > MaxIntValue)
                    { retCode = false; }
                }
            }
            else
            { retCode = false; } // data format not found

            return retCode;
        }

        /// <summary>
        /// Sets TopLeftVal to the maximum and BottomRightVal to the minimum of the current format;
        /// format 8, for example, gives 32767 and −32768. The fields skip the setter check, and
        /// both changes are then raised. An unlisted format leaves both untouched, and a listed
        /// code outside 0–14 throws.
        /// </summary>
        public override void UpdateInputRange()
        {
            long    MinIntValue,
                    MaxIntValue;
            
            String key;
            if (TouchDesigner.ViewModels.Globals.MarkerDataFormatOptions.TryGetValue(StatusMarkerParams.DataFormat, out key))
            {
                switch (StatusMarkerParams.DataFormat)
                {
                    case 0:
                        { MinIntValue = 0; MaxIntValue = 0; } break;
                    case 1:
                        { MinIntValue = 0; MaxIntValue = 1; } break;
                    case 2:
                        { MinIntValue = 0; MaxIntValue = 3; } break;
                    case 3:
                        { MinIntValue = 0; MaxIntValue = 7; } break;
                    case 4:
                        { MinIntValue = 0; MaxIntValue = 15; } break;
                    case 5:
                        { MinIntValue = 0; MaxIntValue = 255; } break;
                    case 6:
                        { MinIntValue = -128; MaxIntValue = 127; } break;
                    case 7:
                        { MinIntValue = 0; MaxIntValue = 65535; } break;
                    case 8:
                        { MinIntValue = -32768; MaxIntValue = 32767; } break;
                    case 9:
                        { MinIntValue = 0; MaxIntValue = 16777215; } break;
                    case 10:
                        { MinIntValue = 0; MaxIntValue = 4294967295; } break;
                    case 11:
                        { MinIntValue = -2147483648; MaxIntValue = 2147483647; } break;
                    case 12:
                    case 13:
                    case 14:
                        { MinIntValue = 0; MaxIntValue = 255; } break;
                    default:
                        throw new ArgumentException("Unhandled data format");

                }
                this._topLeftVal = MaxIntValue;
                this._bottomRightVal = MinIntValue;

                RaisePropertyChanged("TopLeftVal");
                RaisePropertyChanged("BottomRightVal");
            }
        }

        #endregion Methods

    }
}
