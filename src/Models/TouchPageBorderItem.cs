/*
 * Static page item drawn as a border with separate X and Y corner radii and a line width. Its type
 * tag StaticModelType is computed, and XmlIgnore keeps XmlSerializer from writing it.
 */
using System;
using System.Xml.Serialization;
using TouchDesigner.ViewModels;
using TouchDesigner.Helper;


namespace TouchDesigner.Models
{
    [Serializable]
    public class TouchPageBorderItem : TouchPageStaticItem
    {
        private double cornerRadiusX;
        private double cornerRadiusY;
        private int lineWidth;


        #region Properties
        
        [XmlIgnore]
        public override StaticItemType StaticModelType { get { return StaticItemType.StaticItemBorder; } }

        public double CornerRadiusX {
            get { return cornerRadiusX; }
            set { SetProperty( ref cornerRadiusX, value ); }
        }
        
        public double CornerRadiusY {
            get { return cornerRadiusY; }
            set { SetProperty( ref cornerRadiusY, value ); }
        }

        public int LineWidth {
            get { return lineWidth; }
            set { SetProperty(ref lineWidth, value); }
        }

        #endregion Properties


        #region Constructor

        /// <summary>
        /// Defaults are a 100×100 item with line width 2, a transparent background and a white
        /// foreground. The colors are given by name, not by code.
        /// </summary>
        public TouchPageBorderItem()
            : base()
        {
            base.DimX = 100;
            base.DimY = 100;
            LineWidth = 2;
            base.BgColorName = "Transparent";
            base.FgColorName = "White";
        }
        #endregion Constructor

    }
}
