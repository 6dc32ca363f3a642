using System;
using System.Xml.Serialization;

namespace TouchDesigner.Models
{
    [Serializable]
    public class TouchPageLineItem : TouchPageStaticItem
    {
        private OrientationOptions orientationOptionsDummy;
        private OrientationOptions orientation;
        private int lineLength = 0;
        private int lineWidth = 0;

        [XmlIgnore]
        public override StaticItemType StaticModelType
        {
            get { return StaticItemType.StaticItemLine; }
        }
        public int LineLength
        {
            get { return lineLength; }
            set { SetProperty(ref lineLength, value); }
        }
        public int LineWidth
        {
            get { return lineWidth; }
            set { SetProperty(ref lineWidth, value); }
        }
        public OrientationOptions Orientation
        {
            get { return orientation; }
            set { SetProperty(ref orientation, value); }
        }

        // only for convert
        [XmlIgnore]
        public OrientationOptions OrientationOptionsDummy
        {
            get { return orientationOptionsDummy; }
            set { orientationOptionsDummy = value; }
        }

        /// <summary>
        /// Maps length and width onto the bounding box by orientation. Horizontal with length 100
        /// and width 2 gives DimX 100 and DimY 2; any other orientation gives DimX 2 and DimY 100.
        /// The LineLength, LineWidth and Orientation setters do not update the dimensions, so this
        /// must be called after changing them.
        /// </summary>
        public void SwapDimension()
        {
            if (orientation == OrientationOptions.horizontal)
            {
                DimX = LineLength;
                DimY = LineWidth;
            }
            else
            {
                DimX = LineWidth;
                DimY = LineLength;
            }
        }

        /// <summary>
        /// DimX and DimY stay at the base value of 0 until SwapDimension runs.
        /// </summary>
        public TouchPageLineItem()
        {
            LineLength = 100;
            LineWidth = 2;
            Orientation = OrientationOptions.horizontal;
            base.BgColorName = "White";
        }
    }
}
