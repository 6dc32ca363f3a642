/*
 * Holds the slider logic that the slider's view item and control item share, and reports the
 * view-item type.
 */
using TouchDesigner.Models;

namespace TouchDesigner.ViewModels
{
    /**
     * スライダーはビューアイテムとコントロールアイテムの2つのインスタンスが必要
     * 共通の処理を SliderViewItemViewModel に記載し、コントロールアイテムは SliderItemViewModel で差異を吸収する設計とした。
     */
    class SliderViewItemViewModel : ControlItemBaseViewModel
    {
        // Public
        public override ControlItemType ControlModelType
        {
            get
            {
                // SliderItemViewModel overrides this value, which is what tells the two slider
                // instances apart.
                return ControlItemType.ControlItemSliderView;
            }
        }
    }
}
