/*
 * Push button control with a mode byte, two marker parameter sets and a group of command ids,
 * timer values and update flags. It allows two state entries and uses the button group of the base
 * marker defaults. After the base Init, Init resets each of its own fields by writing them
 * directly, so no change events are raised for them.
 */
using System;
using TouchDesigner.ViewModels;

namespace TouchDesigner.Models
{

    [Serializable]
    public class TouchPagePushButtonItem : TouchPageControlItem
    {
        /// <summary>
        /// Defaults to 5, which the mode list below names Push. Both constructors and Init set it
        /// directly.
        /// </summary>
        private byte pushButtonMode;
        private byte sp_page_mode;
        private byte sp_com_fix;
        private Int16 sp_com_id_clicked_16;
        private Int16 sp_com_id_released_16;
        private Int16 sp_com_id_push_timer_0_16;
        private Int16 sp_com_id_push_timer_1_16;
        private Int16 sp_time_ms_16;
        private Int16 sp_FirstRepTimePeriod_ms_16;
        private byte sp_timer_mode;
        private byte sp_auto_update_on_click;
        private byte sp_auto_update_on_release;

        public override ControlItemType ControlModelType
        {
            get { return ControlItemType.ControlItemPushButton; }
        }
        public override int GetControlStateBgImagesMaxCount()
        {
            return 2;
        }
        public override bool HasSubControlWithImages()
        {
            return false;
        }

        /// <summary>
        /// values: 0a( JoystikAutoReturn ) = 10, 0b( JoystikAutoReturnX ) = 11, 0c( JoystikAutoReturnY ) = 12, 
        /// 1( Push ) = 5, 2( Toggle ) = 6, 3 ( ValueClipboard ) = 7, 4( UpdateObjectsOnPress ) = 8, 5( LegacyMode ) = 9
        /// </summary>
        public byte PushButtonMode
        {
            get { return pushButtonMode; }
            set { SetProperty(ref pushButtonMode, value); }
        }
        /// <summary>
        /// mode of change page linked with command in internal server
        /// values 0 ( emberCon mode ) or 0x1F ( EmberScript mode )
        /// </summary>
        public byte Sp_page_mode
        {
            get { return sp_page_mode; }
            set { SetProperty(ref sp_page_mode, value); }
        }
        /// <summary>
        /// mode of command calling in internal server fixed 0
        /// </summary>
        public byte Sp_com_fix
        {
            get { return sp_com_fix; }
            set { SetProperty(ref sp_com_fix, value); }
        }
        public Int16 Sp_com_id_clicked_16
        {
            get { return sp_com_id_clicked_16; }
            set { SetProperty(ref sp_com_id_clicked_16, value); }
        }
        public Int16 Sp_com_id_released_16
        {
            get { return sp_com_id_released_16; }
            set { SetProperty(ref sp_com_id_released_16, value); }
        }

        public Int16 Sp_com_id_push_timer_0_16
        {
            get { return sp_com_id_push_timer_0_16; }
            set { SetProperty(ref sp_com_id_push_timer_0_16, value); }
        }
        public Int16 Sp_com_id_push_timer_1_16
        {
            get { return sp_com_id_push_timer_1_16; }
            set { SetProperty(ref sp_com_id_push_timer_1_16, value); }
        }
        /// <summary>
        /// Int16, so the largest storable time is 32767.
        /// </summary>
        public Int16 Sp_time_ms_16
        {
            get { return sp_time_ms_16; }
            set { SetProperty(ref sp_time_ms_16, value); }
        }
        public Int16 Sp_FirstRepTimePeriod_ms_16
        {
            get { return sp_FirstRepTimePeriod_ms_16; }
            set { SetProperty(ref sp_FirstRepTimePeriod_ms_16, value); }
        }
        public byte Sp_timer_mode
        {
            get { return sp_timer_mode; }
            set { SetProperty(ref sp_timer_mode, value); }
        }
        public byte Sp_auto_update_on_click
        {
            get { return sp_auto_update_on_click; }
            set { SetProperty(ref sp_auto_update_on_click, value); }
        }
        public byte Sp_auto_update_on_release
        {
            get { return sp_auto_update_on_release; }
            set { SetProperty(ref sp_auto_update_on_release, value); }
        }

        public TouchPagePushButtonItem() : base()
        {
            pushButtonMode = 5;
            DimX = 100;
            DimY = 100;
        }

        /// <summary>
        /// Creates the target marker from the same format and scan mode as the status marker, as a
        /// separate MarkerParams object. The parameterless constructor leaves both markers null.
        /// </summary>
        public TouchPagePushButtonItem(uint dataFormat, uint scanMode) : base(dataFormat, scanMode)
        {
            TargetMarkerParams = new MarkerParams(dataFormat, scanMode);
            pushButtonMode = 5;
            DimX = 100;
            DimY = 100;
        }

        public override TouchPageItem Init()
        {
            // Base Init runs first, so the image slots and status marker defaults are in place
            // before this class resets its own fields.
            base.Init();
            pushButtonMode = 5;
            sp_page_mode = 0;
            sp_com_fix = 0;
            sp_com_id_clicked_16 = 0;
            sp_com_id_released_16 = 0;
            sp_com_id_push_timer_0_16 = 0;
            sp_com_id_push_timer_1_16 = 0;
            sp_time_ms_16 = 0;
            sp_FirstRepTimePeriod_ms_16 = 0;
            sp_timer_mode = 0;
            sp_auto_update_on_click = 0;
            sp_auto_update_on_release = 0;
            return this;
        }
    }
}
