/*
 * Button control item: reports ControlItemButton, allows up to four background images per control
 * state, and has no image-bearing sub-controls. Everything else comes from TouchPageControlItem.
 */
using System;
using TouchDesigner.ViewModels;


namespace TouchDesigner.Models
{
    [Serializable]
    public class TouchPageButtonItem : TouchPageControlItem
    {
        public override ControlItemType ControlModelType { get { return ControlItemType.ControlItemButton; } }


        public override int GetControlStateBgImagesMaxCount()
        {
            return 4;
        }

        public override bool HasSubControlWithImages()
        {
            return false;
        }

        public TouchPageButtonItem() 
            : base() 
        {
        }

    }
}
