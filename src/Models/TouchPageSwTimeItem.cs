/*
 * Control item holding a description text and a number SwTimeNo, sized 100×100 by either
 * constructor. Init runs the base item's Init first, then sets SwTimeNo to 1, and returns this so
 * it can be chained after construction.
 */
using System;

using TouchDesigner.ViewModels;
using TouchDesigner.Helper;
using TouchDesigner.ViewModelCore;

namespace TouchDesigner.Models
{
    [Serializable]
    public class TouchPageSwTimeItem : TouchPageControlItem
    {
        private String descText;
        private byte swTimeNo;


        #region Properties

        public override ControlItemType ControlModelType
        {
            get { return ControlItemType.ControlItemSwTime; }
        }

        /// <summary>
        /// Allows at most two background images per control state, half the button item's four.
        /// </summary>
        public override int GetControlStateBgImagesMaxCount()
        {
            return 2;
        }

        public override bool HasSubControlWithImages()
        {
            return false;
        }

        public String DescText
        {
            get { return descText; }
            set { SetProperty(ref descText, value); }
        }

        public byte SwTimeNo
        {
            get { return swTimeNo; }
            set { SetProperty(ref swTimeNo, value); }
        }

        #endregion Properties


        #region Constructor
        
        public TouchPageSwTimeItem() : base()
        {
            DimX = 100;
            DimY = 100;
        }

        /// <summary>
        /// Gives the same size as the default constructor and also forwards the data format and
        /// scan mode to the base control item.
        /// </summary>
        public TouchPageSwTimeItem(UInt32 dataFormat, UInt32 scanMode) 
            : base( dataFormat, scanMode )
        {
            DimX = 100;
            DimY = 100;
        }

        #endregion Constructor


        #region Methods

        public override TouchPageItem Init()
        {
            base.Init();
            SwTimeNo = 1;
            
            return this;
        }
        #endregion Methods
    }
}
