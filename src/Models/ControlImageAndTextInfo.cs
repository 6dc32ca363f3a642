/*
 * Extends the single-image control model with a text element and a symbol element. Each element
 * has its own position and size, and the class adds font and color settings plus a computed merged
 * rectangle. Every setter goes through SetProperty, so changes raise notifications. Setting any of
 * the five font fields rebuilds the FontInfo display string from the current field values.
 * CalculateImageTextMergePosAndSize takes whichever of the background, text and symbol are
 * non-empty, combines them into one bounding rectangle, clips it to a given width and height, and
 * stores the result in the MergedBkImage fields. Assign and ClearAllBkImageRelations each call the
 * base version first and then handle the fields added here.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;

namespace TouchDesigner.Models
{
    /// <summary>
    /// Class implements the image and text based control.
    /// </summary>
    [Serializable]
    public class ControlImageAndTextInfo : ControlImageInfo
    {
        #region member variables

        /// <summary>
        /// File name of the merged background image. It is only stored, copied and cleared here;
        /// ClearAllBkImageRelations resets it to null together with the four MergedBkImage
        /// coordinates.
        /// </summary>
        private string internalMergedBkImageFile;
        /// <summary>
        /// The text element's rectangle, in the same coordinate space as the inherited BkImage
        /// fields. CalculateImageTextMergePosAndSize reads these four values only when ControlText
        /// is non-empty.
        /// </summary>
        private int controlTextImagePosX;
        private int controlTextImagePosY;
        private int controlTextImageDimX;
        private int controlTextImageDimY;
        /// <summary>
        /// A non-empty ControlText is what marks the text element as visible in the merge
        /// calculation; null and the empty string are treated the same.
        /// </summary>
        private string controlText;

        /// <summary>
        /// The symbol element's rectangle, handled like the text rectangle but switched on by
        /// ControlSymbolText instead of ControlText.
        /// </summary>
        private int controlSymbolImagePosX;
        private int controlSymbolImagePosY;
        private int controlSymbolImageDimX;
        private int controlSymbolImageDimY;
        private string controlSymbolText;

        /// <summary>
        /// Output of CalculateImageTextMergePosAndSize: the clipped bounding rectangle of all
        /// visible elements. ClearAllBkImageRelations sets all four back to 0.
        /// </summary>
        private int mergedBkImagePosX;
        private int mergedBkImagePosY;
        private int mergedBkImageDimX;
        private int mergedBkImageDimY;

        /// <summary>
        /// These five font fields feed FontInfo, and each of their setters rebuilds it.
        /// textColorName is kept separately and does not affect FontInfo.
        /// </summary>
        private string fontFamilyName;
        private double fontSize;
        private string fontStyleName;
        private string fontWeightName;
        private string fontStretchName;
        private string textColorName;

        /// <summary>
        /// Font settings for the symbol text only; changing them never touches FontInfo.
        /// </summary>
        private string symbolFontFamilyName;
        private double symbolFontSize;
        private string symbolTextColorName;
        
        /// <summary>
        /// Cached display string for the text font. Only the FontInfo setter writes it.
        /// </summary>
        private string _fontInfo;
        #endregion
        
        #region properties
        public string InternalMergedBkImageFile
        {
            get { return this.internalMergedBkImageFile; }

            set
            {
                this.SetProperty(ref this.internalMergedBkImageFile, value, "InternalMergedBkImageFile");
            }
        }

        public string ControlText
        {
            get { return this.controlText; }

            set
            {
                this.SetProperty(ref this.controlText, value, "ControlText");
            }
        }

        public int ControlTextImagePosX
        {
            get { return this.controlTextImagePosX; }

            set
            {
                this.SetProperty(ref this.controlTextImagePosX, value, "ControlTextImagePosX");
            }
        }

        public int ControlTextImagePosY
        {
            get { return this.controlTextImagePosY; }

            set
            {
                this.SetProperty(ref this.controlTextImagePosY, value, "ControlTextImagePosY");
            }
        }

        public int ControlTextImageDimX
        {
            get { return this.controlTextImageDimX; }

            set
            {
                this.SetProperty(ref this.controlTextImageDimX, value, "ControlTextImageDimX");
            }
        }
        public int ControlTextImageDimY
        {
            get { return this.controlTextImageDimY; }

            set
            {
                this.SetProperty(ref this.controlTextImageDimY, value, "ControlTextImageDimY");
            }
        }

        public int ControlSymbolImagePosX
        {
            get { return this.controlSymbolImagePosX; }

            set
            {
                this.SetProperty(ref this.controlSymbolImagePosX, value, "ControlSymbolImagePosX");
            }
        }

        public int ControlSymbolImagePosY
        {
            get { return this.controlSymbolImagePosY; }

            set
            {
                this.SetProperty(ref this.controlSymbolImagePosY, value, "ControlSymbolImagePosY");
            }
        }

        public int ControlSymbolImageDimX
        {
            get { return this.controlSymbolImageDimX; }

            set
            {
                this.SetProperty(ref this.controlSymbolImageDimX, value, "ControlSymbolImageDimX");
            }
        }

        public int ControlSymbolImageDimY
        {
            get { return this.controlSymbolImageDimY; }

            set
            {
                this.SetProperty(ref this.controlSymbolImageDimY, value, "ControlSymbolImageDimY");
            }
        }

        public int MergedBkImagePosX
        {
            get { return this.mergedBkImagePosX; }

            set
            {
                this.SetProperty(ref this.mergedBkImagePosX, value, "MergedBkImagePosX");
            }
        }

        public int MergedBkImagePosY
        {
            get { return this.mergedBkImagePosY; }

            set
            {
                this.SetProperty(ref this.mergedBkImagePosY, value, "MergedBkImagePosY");
            }
        }

        public int MergedBkImageDimX
        {
            get { return this.mergedBkImageDimX; }

            set
            {
                this.SetProperty(ref this.mergedBkImageDimX, value, "MergedBkImageDimX");
            }
        }

        public int MergedBkImageDimY
        {
            get { return this.mergedBkImageDimY; }

            set
            {
                this.SetProperty(ref this.mergedBkImageDimY, value, "MergedBkImageDimY");
            }
        }

        public string FontFamilyName
        {
            get { return this.fontFamilyName; }

            set
            {
                this.SetProperty(ref this.fontFamilyName, value, "FontFamilyName");

                // Any assignment to FontInfo triggers a rebuild from the current fields, and the
                // empty string passed here is ignored. This runs after SetProperty, so the new
                // family name is already stored when the string is composed.
                this.FontInfo = "";
            }
        }
        public double FontSize
        {
            get { return this.fontSize; }

            set
            {
                this.SetProperty(ref this.fontSize, value, "FontSize");

                this.FontInfo = "";
            }
        }
        public string FontStyleName
        {
            get { return this.fontStyleName; }

            set
            {
                this.SetProperty(ref this.fontStyleName, value, "FontStyleName");

                this.FontInfo = "";
            }
        }
        public string FontWeightName
        {
            get { return this.fontWeightName; }

            set
            {
                this.SetProperty(ref this.fontWeightName, value, "FontWeightName");

                this.FontInfo = "";
            }
        }
        public string FontStretchName
        {
            get
            {
                return fontStretchName;
            }

            set
            {
                this.SetProperty(ref this.fontStretchName, value, "FontStretchName");

                this.FontInfo = "";
            }
        }

        public string TextColorName
        {
            get { return this.textColorName; }
            set
            {
                // The text color is not part of FontInfo, so unlike the font setters this one does
                // not trigger a rebuild.
                this.SetProperty(ref this.textColorName, value, "TextColorName");
            }
        }

        public string SymbolFontFamilyName
        {
            get { return this.symbolFontFamilyName; }

            set
            {
                this.SetProperty(ref this.symbolFontFamilyName, value, "SymbolFontFamilyName");
            }
        }
        public double SymbolFontSize
        {
            get { return this.symbolFontSize; }

            set
            {
                this.SetProperty(ref this.symbolFontSize, value, "SymbolFontSize");
            }
        }
        public string ControlSymbolText
        {
            get { return this.controlSymbolText; }

            set
            {
                this.SetProperty(ref this.controlSymbolText, value, "ControlSymbolText");
            }
        }
        public string SymbolTextColorName
        {
            get { return this.symbolTextColorName; }
            set
            {
                this.SetProperty(ref this.symbolTextColorName, value, "SymbolTextColorName");
            }
        }

        /// <summary>
        /// Excluded from XML serialization because it is derived; it is rebuilt whenever the font
        /// properties are set through their setters.
        /// </summary>
        [XmlIgnore]
        public string FontInfo
        {
            get
            {
                return this._fontInfo;
            }

            // The incoming value is never read: the setter composes the string from the font
            // fields and stores the result with SetProperty.
            set
            {
                // If the family name is null or empty nothing is stored, so _fontInfo keeps
                // whatever string it held before.
                var fontInfo = "";

                // if there's a valid font...
                if (string.IsNullOrEmpty(this.fontFamilyName) == false)
                {
                    fontInfo = "[ ";     // spaces are to be inserted for display correctness
                    fontInfo += "Font: ";
                    fontInfo += this.fontFamilyName;

                    // Style, weight and stretch are each appended only when non-empty, separated
                    // by " / ", so a missing part leaves no empty slot in the string.
                    if (string.IsNullOrEmpty(this.fontStyleName) == false)
                    {
                        fontInfo += " / " + this.fontStyleName;
                    }

                    if (string.IsNullOrEmpty(this.fontWeightName) == false)
                    {
                        fontInfo += " / " + this.fontWeightName;
                    }

                    if (string.IsNullOrEmpty(this.fontStretchName) == false)
                    {
                        fontInfo += " / " + this.fontStretchName;
                    }

                    // Worked example: the constructor's FontSize of 24 yields "Size: 18", giving
                    // the string "[ Font: Arial / Normal / Normal / Normal - Size: 18 ]".
                    double fontFaceSize = this.fontSize * 0.75;    // for compatibility with Touch modules...
                    fontInfo += " - Size: " + fontFaceSize;

                    fontInfo += " ]";     // spaces are to be inserted for display correctness

                    this.SetProperty(ref this._fontInfo, fontInfo, "FontInfo");
                }
            }
        }
        #endregion

        #region constructor
        /// <summary>
        /// The base constructor runs first; then the defaults are set through the properties, so
        /// each font setter rebuilds FontInfo along the way.
        /// </summary>
        public ControlImageAndTextInfo() : base()
        {
            this.TextColorName = "#FFFFFFFF";

            // The family is assigned before size, style, weight and stretch, so each later font
            // setter finds a non-empty family and its rebuild stores a string.
            this.FontFamilyName = "Arial";
            this.FontSize = 24;                 // [PPI]: 0.75 * 32.0;
            this.FontStyleName = "Normal";
            this.FontWeightName = "Normal";
            this.FontStretchName = "Normal";

            this.SymbolFontFamilyName = "Wingdings";
            this.SymbolFontSize = 24;                               // [PPI]: 0.75 * 32.0;
            this.SymbolTextColorName = "#FFFFFFFF";
        }
        #endregion

        #region public methods
        /// <summary>
        /// This is an overload, not an override. Calling Assign through a ControlImageInfo
        /// reference picks the base version, which copies only the background fields. A null src
        /// throws before anything is copied.
        /// </summary>
        public void Assign(ControlImageAndTextInfo src)
        {
            if (src == null)
            {
                throw new ArgumentNullException();
            }

            // The inherited background fields are copied before the text, symbol and merged
            // fields.
            base.Assign(src);

            this.InternalMergedBkImageFile = src.InternalMergedBkImageFile;
            this.ControlText = src.ControlText;
            this.ControlTextImagePosX = src.ControlTextImagePosX;
            this.ControlTextImagePosY = src.ControlTextImagePosY;
            this.ControlTextImageDimX = src.ControlTextImageDimX;
            this.ControlTextImageDimY = src.ControlTextImageDimY;

            this.ControlSymbolText = src.ControlSymbolText;
            this.ControlSymbolImagePosX = src.ControlSymbolImagePosX;
            this.ControlSymbolImagePosY = src.ControlSymbolImagePosY;
            this.ControlSymbolImageDimX = src.ControlSymbolImageDimX;
            this.ControlSymbolImageDimY = src.ControlSymbolImageDimY;

            this.MergedBkImagePosX = src.MergedBkImagePosX;
            this.MergedBkImagePosY = src.MergedBkImagePosY;
            this.MergedBkImageDimX = src.MergedBkImageDimX;
            this.MergedBkImageDimY = src.MergedBkImageDimY;

            this.TextColorName = src.TextColorName;
            // The font fields are copied one at a time through their setters, so FontInfo is
            // rebuilt after each one. Only after the last copy (stretch) does it fully reflect
            // src.
            this.FontFamilyName = src.FontFamilyName;
            this.FontSize = src.FontSize;
            this.FontStyleName = src.FontStyleName;
            this.FontWeightName = src.FontWeightName;
            this.FontStretchName = src.FontStretchName;

            this.SymbolTextColorName = src.SymbolTextColorName;
            this.SymbolFontFamilyName = src.SymbolFontFamilyName;
            this.SymbolFontSize = src.SymbolFontSize;
        }

        /// <summary>
        /// Runs the base reset first, then zeroes the merged rectangle and drops the merged file
        /// name. Text, symbol and font settings are kept.
        /// </summary>
        internal override void ClearAllBkImageRelations()
        {
            // first do the base clear method
            base.ClearAllBkImageRelations();

            // add additional elements to clear...
            this.InternalMergedBkImageFile = null;
            this.MergedBkImagePosX = 0;
            this.MergedBkImagePosY = 0;
            this.MergedBkImageDimX = 0;
            this.MergedBkImageDimY = 0;
        }

        /// <summary>
        /// Returns false and leaves the MergedBkImage fields unchanged when the background file,
        /// text and symbol are all empty. Otherwise it computes a bounding rectangle of the visible
        /// elements, clips it to width by height, stores it and returns true.
        /// </summary>
        internal bool CalculateImageTextMergePosAndSize(int width, int height)
        {
            var mergedImagePosMinX = 0;
            var mergedImagePosMaxX = 0;
            var mergedImagePosMinY = 0;
            var mergedImagePosMaxY = 0;
            var mergedImageDimX = 0;
            var mergedImageDimY = 0;

            var bkVisible = false;
            var textVisible = false;
            var symbolVisible = false;

            // what's visible...
            bkVisible = string.IsNullOrEmpty(this.BkImageFile) == false;
            // Visibility depends only on non-empty strings; the element's size is not checked, so
            // a visible element with zero size still takes part.
            textVisible = string.IsNullOrEmpty(this.ControlText) == false;
            symbolVisible = string.IsNullOrEmpty(this.ControlSymbolText) == false;

            // if neither image nor text is visible...
            if (!bkVisible && !textVisible && !symbolVisible)
            {
                return false;       // no merged image needed...
            }

            var rectList = new List<Rect>();

            // With exactly one visible element, that element's own rectangle is used directly and
            // no Rect values are built.
            if (bkVisible == true && textVisible == false && symbolVisible == false)
            {
                mergedImagePosMinX = this.BkImagePosX;
                mergedImagePosMaxX = mergedImagePosMinX + this.BkImageDimX;

                mergedImagePosMinY = this.BkImagePosY;
                mergedImagePosMaxY = mergedImagePosMinY + this.BkImageDimY;
            }
            else if (bkVisible == false && textVisible == true && symbolVisible == false)
            {
                mergedImagePosMinX = this.ControlTextImagePosX;
                mergedImagePosMaxX = mergedImagePosMinX + this.controlTextImageDimX;

                mergedImagePosMinY = this.ControlTextImagePosY;
                mergedImagePosMaxY = mergedImagePosMinY + this.ControlTextImageDimY;
            }
            else if (bkVisible == false && textVisible == false && symbolVisible == true)
            {
                mergedImagePosMinX = this.ControlSymbolImagePosX;
                mergedImagePosMaxX = mergedImagePosMinX + this.controlSymbolImageDimX;

                mergedImagePosMinY = this.ControlSymbolImagePosY;
                mergedImagePosMaxY = mergedImagePosMinY + this.ControlSymbolImageDimY;
            }
            else    // at least two elements are visible...
            {
                // This branch is reached with two or three visible elements, so rectList holds at
                // least two entries and the union loop below always runs.
                Rect rect;

                // add main rect to list if elements are visible
                if (bkVisible == true)
                {
                    // main background...
                    rect = new Rect();

                    rect.X = this.BkImagePosX;
                    rect.Y = this.BkImagePosY;
                    // WPF's Rect throws an ArgumentException for a negative Width or Height, so
                    // negative dimensions only pass through the single-element branches above.
                    rect.Width = this.BkImageDimX;
                    rect.Height = this.BkImageDimY;

                    rectList.Add(rect);
                }

                // add text rect to list if elements are visible
                if (textVisible == true)
                {
                    // text...
                    rect = new Rect();

                    rect.X = this.ControlTextImagePosX;
                    rect.Y = this.ControlTextImagePosY;
                    rect.Width = this.ControlTextImageDimX;
                    rect.Height = this.ControlTextImageDimY;

                    rectList.Add(rect);
                }

                // add symbol rect to list if elements are visible
                if (symbolVisible == true)
                {
                    // symbol...
                    rect = new Rect();

                    rect.X = this.ControlSymbolImagePosX;
                    rect.Y = this.ControlSymbolImagePosY;
                    rect.Width = this.ControlSymbolImageDimX;
                    rect.Height = this.ControlSymbolImageDimY;

                    rectList.Add(rect);
                }

                var unionRect = rectList[0];

                if (rectList.Count > 1)
                {
                    for (var index = 1; index < rectList.Count; index++)
                    {
                        // Rect.Union returns the smallest rectangle containing both inputs. For
                        // example, a background at (10,20) sized 100x50 and text at (50,60) sized
                        // 80x30 give Left 10, Top 20, Width 120, Height 70.
                        unionRect = Rect.Union(unionRect, rectList[index]);
                    }
                }

                // The inputs were ints, so the conversion is exact. The maximum is rebuilt as the
                // minimum plus the size; continuing the example, the minimum is (10,20) and the
                // maximum is (130,90).
                mergedImagePosMinX = Convert.ToInt32(unionRect.Left);
                mergedImagePosMaxX = mergedImagePosMinX + Convert.ToInt32(unionRect.Width);

                mergedImagePosMinY = Convert.ToInt32(unionRect.Top);
                mergedImagePosMaxY = mergedImagePosMinY + Convert.ToInt32(unionRect.Height);
            }

            // do some check ...
            mergedImagePosMinX = Math.Max(0, mergedImagePosMinX);
            // Negative starts are moved to 0 while the maximum stays put, so the size shrinks to
            // the part that lies at or beyond the origin.
            mergedImagePosMinY = Math.Max(0, mergedImagePosMinY);

            // A start beyond the area is pulled back to width - 4 (height - 2 for Y). Because the
            // maximum then lies further out, the Math.Min below yields a strip exactly 4 wide (or
            // 2 high).
            if (mergedImagePosMinX > width)
            {
                mergedImagePosMinX = width - 4;
            }

            if (mergedImagePosMinY > height)
            {
                mergedImagePosMinY = height - 2; 
            }

            // The size is the smaller of the room left in the area and the element extent.
            // Continuing the example with width 120 and height 80: DimX = min(110, 120) = 110 and
            // DimY = min(60, 70) = 60.
            mergedImageDimX = Math.Min(width - mergedImagePosMinX, mergedImagePosMaxX - mergedImagePosMinX);
            mergedImageDimY = Math.Min(height - mergedImagePosMinY, mergedImagePosMaxY - mergedImagePosMinY);

            // Only on this path are the results written back, and each write raises its change
            // notification.
            this.MergedBkImagePosX = mergedImagePosMinX;
            this.MergedBkImagePosY = mergedImagePosMinY;
            this.MergedBkImageDimX = mergedImageDimX;
            this.MergedBkImageDimY = mergedImageDimY;

            return true;
        }
        #endregion
    }
}
