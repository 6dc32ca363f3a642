/*
 * Kinds of control item with their display names, plus a separate enum of move directions.
 */
using System.ComponentModel;
using TouchDesigner.Properties;

namespace TouchDesigner.ViewModels
{
    public enum ControlItemType
    {
        /// <summary>
        /// Members count up from 0 in order, so ControlItemNone is 0 and ControlItemLinkMenuSubItem
        /// is 14; inserting a member shifts every later value.
        /// </summary>
        [Description("-----")]              ControlItemNone,
        [Description("Link Button")]        ControlItemLinkButton,
        [Description("Dim Button")]         ControlItemDimButton,
        [Description("Button")]             ControlItemButton,
        [Description("Push Button")]        ControlItemPushButton,
        [Description("Bitmap Value")]       ControlItemBitmapValue,
        [Description("Value Edit")]         ControlItemValueEdit,
        [Description("Slider")]             ControlItemSlider,
        /// <summary>
        /// SliderView and SwTime look up localized text by key in EnumResources, while the other
        /// members use fixed English text.
        /// </summary>
        [TypeConverter.LocalizedDescription("SliderView", typeof(EnumResources))]        ControlItemSliderView,
        [Description("Bargraph")]           ControlItemBargraph,
        [TypeConverter.LocalizedDescription("IsygltSwTime", typeof(EnumResources))]         ControlItemSwTime,
        [Description("Color Button")]       ControlItemColorButton,
        [Description("Color Edit")]         ControlItemColorEdit,
        [Description("Link Menu")]          ControlItemLinkMenu,
        [Description("Link Menu SubItem")]  ControlItemLinkMenuSubItem,
    }


    /// <summary>
    /// MoveDirection is internal, unlike the public enums here, and NoMove is its zero default.
    /// </summary>
    enum MoveDirection
    {
        NoMove,
        Left,
        Right,
        Up,
        Down,
    };
}
