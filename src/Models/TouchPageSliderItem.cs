/*
 * Slider control that extends the slider view item with slot width and colors, a glow flag,
 * command ids, four move-out values and a touch mode byte. Its type is ControlItemSlider, which
 * the switch in TouchPageControlItem.Init groups with ControlItemSliderView. Both constructors set
 * the slider width to 100 and the length to 400. Init writes its own defaults after calling the
 * base Init.
 */
using System;
using TouchDesigner.ViewModels;

namespace TouchDesigner.Models
{

    [Serializable]
    public class TouchPageSliderItem : TouchPageSliderViewItem
    {
        private int slotWidth;
        private string slotUpColorName;
        private string slotDownColorName;
        private byte useGlowEffect;
        private Int16 sp_com_id_clicked_16;
        private Int16 sp_com_id_released_16;
        private Int16 sp_com_id_value_change_16;
        private Int16 sp_Reserve_C_16;
        private Int16 sp_MoveOutLinks_32;
        private int sp_MoveOutRechts_32;
        private int sp_MoveOutOben_32;
        private int sp_MoveOutUnten_32;
        private byte touchmodeRectOnLevel;

        /// <summary>
        /// Overrides the slider view type, so marker defaults and any type checks treat this item
        /// as a full slider.
        /// </summary>
        public override ControlItemType ControlModelType
        {
            get { return ControlItemType.ControlItemSlider; }
        }

        public int SlotWidth
        {
            get { return slotWidth; }
            set { SetProperty(ref slotWidth, value); }
        }

        public string SlotUpColorName
        {
            get { return slotUpColorName; }
            set { SetProperty(ref slotUpColorName, value); }
        }
        public string SlotDownColorName
        {
            get { return slotDownColorName; }
            set { SetProperty(ref slotDownColorName, value); }
        }
        public byte UseGlowEffect
        {
            get { return useGlowEffect; }
            set { SetProperty(ref useGlowEffect, value); }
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
        public Int16 Sp_com_id_value_change_16
        {
            get { return sp_com_id_value_change_16; }
            set { SetProperty(ref sp_com_id_value_change_16, value); }
        }
        public Int16 Sp_Reserve_C_16
        {
            get { return sp_Reserve_C_16; }
            set { SetProperty(ref sp_Reserve_C_16, value); }
        }
        public Int16 Sp_MoveOutLinks_32
        {
            get { return sp_MoveOutLinks_32; }
            set { SetProperty(ref sp_MoveOutLinks_32, value); }
        }
        public int Sp_MoveOutRechts_32
        {
            get { return sp_MoveOutRechts_32; }
            set { SetProperty(ref sp_MoveOutRechts_32, value); }
        }
        public int Sp_MoveOutOben_32
        {
            get { return sp_MoveOutOben_32; }
            set { SetProperty(ref sp_MoveOutOben_32, value); }
        }
        public int Sp_MoveOutUnten_32
        {
            get { return sp_MoveOutUnten_32; }
            set { SetProperty(ref sp_MoveOutUnten_32, value); }
        }
        public byte TouchmodeRectOnLevel
        {
            get { return touchmodeRectOnLevel; }
            set { SetProperty(ref touchmodeRectOnLevel, value); }
        }

        public TouchPageSliderItem() : base()
        {
            // SliderWidth and SliderLength come from the slider view base. They are set after its
            // constructor has run, so these values replace any defaults it sets.
            SliderWidth = 100;
            SliderLength = 400;
        }

        public TouchPageSliderItem(uint dataFormat, uint scanMode) : base(dataFormat, scanMode)
        {
            SliderWidth = 100;
            SliderLength = 400;
        }

        public override TouchPageItem Init()
        {
            // Base Init runs first. The defaults below are written straight to the fields, so no
            // change events fire for them.
            base.Init();
            slotWidth = 4;
            slotUpColorName = "Green";
            slotDownColorName = "Blue";
            useGlowEffect = 0;
            sp_com_id_clicked_16 = 0;
            sp_com_id_released_16 = 0;
            sp_com_id_value_change_16 = 0;
            sp_Reserve_C_16 = 0;
            sp_MoveOutLinks_32 = 0;
            sp_MoveOutRechts_32 = 0;
            sp_MoveOutOben_32 = 0;
            sp_MoveOutUnten_32 = 0;
            touchmodeRectOnLevel = 0;
            return this;
        }
    }
}
