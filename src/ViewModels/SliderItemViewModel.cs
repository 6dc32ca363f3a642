/*
 * Builds the control-item side of a slider by inheriting the view-item class and changing only the
 * reported control type.
 */
using TouchDesigner.Models;

namespace TouchDesigner.ViewModels
{
    /**
     * スライダーはビューアイテムとコントロールアイテムの2つのインスタンスが必要
     * このクラスはビューアイテムクラス SliderViewItemViewModel の派生
     */
    class SliderItemViewModel : SliderViewItemViewModel
    {
        // Public
        public override ControlItemType ControlModelType
        {
            get
            {
                // All other behavior comes from SliderViewItemViewModel.
                return ControlItemType.ControlItemSlider;
            }
        }
    }
}
