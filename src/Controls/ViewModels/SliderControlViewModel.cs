/*
 * Builds on SliderViewControlViewModel and, when constructed, stores itself as the model item's
 * WrapperModel.
 */
using System.Windows;
using TouchDesigner.Models;

namespace TouchDesigner.Controls.ViewModels
{
    public class SliderControlViewModel: SliderViewControlViewModel
    {
        internal SliderControlViewModel(TouchPageControlItem modelItem, Size containerSize, string internalImagePath): base(modelItem, containerSize, internalImagePath)
        {
            modelItem.WrapperModel = this;
        }
    }
}
