/*
 * Keeps an item partly inside its container along one axis by correcting its position so that at
 * least a minimum span of the item stays visible at the left/top or right/bottom edge. Both
 * methods take the position by ref and return false when it was out of range. They write the
 * corrected bound back only if makeValid is set, and put a German message into the optional
 * ErrorInfo. Language must be set before any call, otherwise they throw.
 */
using System;
using System.Windows;

namespace TouchDesigner.Validation
{
    // Geänderte Values werden vom VM zurück geschrieben.

    public class ItemVisibilityValidator  
    {
        /// <summary>
        /// Only checked for null here; any non-null value lets the validators run.
        /// </summary>
        private static string language;

        static ItemVisibilityValidator()
        {
        }

        public static string Language
        {
            get { return language; }
            set { language = value; }
        }

        // Validation for PosX of any item.
        public static Boolean ValidateAndFixItemVisibilityHorz(ref double itemPosX, double itemWidth, 
                                                               double minVisibleWidth, double containerWidth, double borderWidth = 0,
                                                               Boolean makeValid = true, ErrorInfo error = null)
        {
            if (Language == null)
                throw new InvalidOperationException("ItemVisibilityValidator is not initialized.");

            var validated = true; 

            // Item too far left: its right edge falls short of the minimum visible span. Example:
            // posX -80, width 100, min 30 gives 20 < 30, so posX becomes 30 - 100 = -70.
            if (itemPosX + itemWidth < minVisibleWidth)
            {
                validated = false;
                double  value = (minVisibleWidth - itemWidth);

                if (makeValid == true)
                    itemPosX = value;

                if (error != null)
                    error.ErrorText = "Der Wert darf nich kleiner sein als " + value;
            }
            else if (containerWidth - itemPosX < minVisibleWidth)
            {
                validated = false;
                // Item too far right: less than the minimum span is left inside the container.
                // Example: container 500, posX 480, min 30 gives 20 < 30, so posX becomes 500 - 30
                // = 470.
                double  value = (containerWidth - minVisibleWidth);

                if (makeValid == true)
                    itemPosX = value;

                if (error != null)
                    error.ErrorText = "Der Wert darf nich größer sein als " + value;
            }
            return validated;
        }

        public static Boolean ValidateAndFixItemVisibilityVert(ref double itemPosY, double itemHeight,
                                                               double minVisibleHeight, double containerHeight, double borderHeight = 0,
                                                               Boolean makeValid = true, ErrorInfo error = null)
        {

            var validated = true; 

            if (Language == null)
                throw new InvalidOperationException("ItemVisibilityValidator is not initialized.");

            // Same two checks as the horizontal method. The left/top case is tested first, so each
            // call applies at most one bound.
            if (itemPosY + itemHeight < minVisibleHeight)
            {
                validated = false;
                double  value = minVisibleHeight - itemHeight;

                if (makeValid == true)
                    itemPosY = value;

                if (error != null)
                    error.ErrorText = "Der Wert darf nich kleiner sein als " + value;
            }
            else if (containerHeight - itemPosY < minVisibleHeight)
            {
                validated = false;
                double value = containerHeight - minVisibleHeight;

                if (makeValid == true)
                    itemPosY = value;

                if (error != null)
                    error.ErrorText = "Der Wert darf nich größer sein als " + value;
            }

            return validated;
        }
    }
}
