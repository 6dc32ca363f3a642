/*
 * Control item of the None kind, with no type-specific data, no background images and no image
 * sub-controls; its constructor gives it int.MaxValue as UniqueId and a dashed name.
 */
namespace TouchDesigner.Models
{
    public class TouchPageControlNoneItem : TouchPageControlItem
    {
        public override ViewModels.ControlItemType ControlModelType => ViewModels.ControlItemType.ControlItemNone;

        public override int GetControlStateBgImagesMaxCount()
        {
            return 0;
        }

        public override bool HasSubControlWithImages()
        {
            return false;
        }

        public TouchPageControlNoneItem()
        {
            UniqueId = int.MaxValue;
            Name = "-----";
        }
    }
}
