/*
 * Notifying model of one special text on a special-mode page: position, alignment, font number,
 * color, the text itself, and an order number from which a display label is built. Defaults come
 * from the parameterless constructor or from Init; the order-number constructor does not apply
 * them by itself.
 */
using System;
using TouchDesigner.ViewModelCore;

namespace TouchDesigner.Models
{
    /// <summary>
    /// Class that represents special texts on special mode pages.
    /// </summary>
    [Serializable]
    public class PageSpecialModeTextInfo : ViewModelBase
    {

        #region private members...

        private int orderNum;
        private int textPosX;
        private int textPosY;
        /// <summary>
        /// Alignment and font number are stored as raw byte numbers; this class gives them no
        /// meaning.
        /// </summary>
        private byte textAlign;
        private byte touchFontNo;
        private string textColorName;
        private string text;
        
        #endregion

        #region public properties
        /// <summary>
        /// Computed, not stored: OrderNum 0 gives "Sondertext 1". Setting OrderNum raises only
        /// "OrderNum", so no change notification is raised for this label.
        /// </summary>
        public string SpecialTextLabel
        {
            get
            {
                return "Sondertext " + (this.OrderNum + 1);
            }
        }
        
        public int OrderNum
        {
            get
            {
                return this.orderNum;
            }

            set
            {
                SetProperty(ref this.orderNum, value, "OrderNum");
            }
        }

        public int TextPosX
        {
            get
            {
                return textPosX;
            }

            set
            {
                this.SetProperty(ref this.textPosX, value, "TextPosX");
            }
        }

        public int TextPosY
        {
            get
            {
                return this.textPosY;
            }
            set
            {
                this.SetProperty(ref this.textPosY, value, "TextPosY");
            }
        }

        public byte TextAlign
        {
            get
            {
                return this.textAlign;
            }
            set
            {
                this.SetProperty(ref this.textAlign, value, "TextAlign");
            }
        }
        
        public byte TouchFontNo
        {
            get
            {
                return this.touchFontNo;
            }

            set
            {
                this.SetProperty(ref this.touchFontNo, value, "TouchFontNo");
            }
        }

        public string TextColorName
        {
            get
            {
                return this.textColorName;
            }

            set
            {
                this.SetProperty(ref this.textColorName, value, "TextColorName");
            }
        }

        public string Text
        {
            get
            {
                return text;
            }

            set
            {
                this.SetProperty(ref this.text, value, "Text");
            }
        }
        #endregion

        #region constructor
        public PageSpecialModeTextInfo() : base()
        {
            // default values...
            this.TextColorName = "#FFFFFFFF";
            this.TextAlign = 0;
            this.TouchFontNo = 5;
        }

        /// <summary>
        /// Sets only OrderNum. The color stays null and the alignment and font number stay 0 unless
        /// Init is called, as in new PageSpecialModeTextInfo(2).Init().
        /// </summary>
        public PageSpecialModeTextInfo(int orderNum) : base()
        {
            this.OrderNum = orderNum;
        }

        /// <summary>
        /// Applies the same defaults as the parameterless constructor and returns this instance, so
        /// the call can be chained after construction. OrderNum, position and text are left
        /// unchanged.
        /// </summary>
        public PageSpecialModeTextInfo Init()
        {
            this.TextColorName = "#FFFFFFFF";
            this.TextAlign = 0;
            this.TouchFontNo = 5;

            return this;
        }
        #endregion

    }
}
