/*
 * Models a bitmap value control on a touch page that allows up to nine per-state background images
 * and holds a push flag, a push value and a toggle value. Init sets the push and toggle defaults
 * on the fields directly and then assigns selection values to the image-and-text entries.
 */
using System;

namespace TouchDesigner.Models
{
    [Serializable]
    public class TouchPageBitmapValueItem : TouchPageControlItem
    {
        private byte usePushValue;
        private short pushValue;
        private short toggleValue;
        public override ViewModels.ControlItemType ControlModelType => ViewModels.ControlItemType.ControlItemBitmapValue;

        public override int GetControlStateBgImagesMaxCount()
        {
            return 9;
        }

        public override bool HasSubControlWithImages()
        {
            return false;
        }

        public byte UsePushValue { get => usePushValue; set => SetProperty(ref usePushValue, value); }
        public short PushValue { get => pushValue; set => SetProperty(ref pushValue, value); }

        public short ToggleValue { get => toggleValue; set => SetProperty(ref toggleValue, value); }

        public TouchPageBitmapValueItem()
        {
            DimX = 100;
            DimY = 100;
        }

        public TouchPageBitmapValueItem(uint dataFormat, uint scanMode) : base(dataFormat, scanMode)
        {
            DimX = 100;
            DimY = 100;
        }

        public override TouchPageItem Init()
        {
            base.Init();

            usePushValue = 0;
            pushValue = 1;
            toggleValue = 0;

            // The loop starts at index 1, so the first entry keeps whatever SelectionValue it
            // already had. Entry 1 gets 0, entry 2 gets 1, and every later entry gets 1000000;
            // with four entries, the values from index 1 onward are 0, 1 and 1000000.
            for (int i = 1; i < ImageAndTextInfoList.Count; i++)
            {
                var actImageAndTextInfo = ImageAndTextInfoList[i];
                switch (i)
                {
                    case 1:
                        actImageAndTextInfo.SelectionValue = 0;
                        break;
                    case 2:
                        actImageAndTextInfo.SelectionValue = 1;
                        break;
                    default:
                        actImageAndTextInfo.SelectionValue = 1000000;
                        break;
                }
            }

            return this;
        }
    }
}
