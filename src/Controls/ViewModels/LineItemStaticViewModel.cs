/*
 * Turns a static line item's length, width and orientation into the two end points of a line drawn
 * through the middle of its thickness, and sets the model's bounding box to match.
 * UpdateControlDimension does all of this work. It runs when a new model is assigned and whenever
 * LineLength, LineWidth or Orientation changes on the model, and in both cases the base handler
 * runs first.
 */
using System;
using System.ComponentModel;
using System.Windows;
using TouchDesigner.Helper;
using TouchDesigner.Models;

namespace TouchDesigner.Controls.ViewModels
{
    class LineItemStaticViewModel : ItemViewModelBase
    {
        #region Properties

        /// <summary>
        /// End points of the line within the element, in the element's own coordinates.
        /// </summary>
        private int x1;
        public int X1
        {
            get { return x1; }
            set { SetProperty(ref this.x1, value); }
        }

        private int y1;
        public int Y1
        {
            get { return y1; }
            set { SetProperty(ref this.y1, value); }
        }

        private int x2;
        public int X2
        {
            get { return x2; }
            set { SetProperty(ref this.x2, value); }
        }

        private int y2;
        public int Y2
        {
            get { return y2; }
            set { SetProperty(ref this.y2, value); }
        }

        #endregion

        #region Constructor

        internal LineItemStaticViewModel(TouchPageLineItem modelItem, Size containerSize) : base(containerSize)
        {
        }

        #endregion

        #region Dimension calculations

        /// <summary>
        /// Only called when an attrbitue changed that actually has an effect on the display
        /// </summary>
        /// <param name="item"></param>
        internal void UpdateControlDimension(TouchPageLineItem item)
        {
            if (item == null)
                return;
            // Horizontal: the line runs along X at half the thickness from the top. For example,
            // length 120 and width 5 give (0,2)-(120,2), because Convert.ToInt32(2.5) rounds to
            // the even 2, and the box becomes 120 by 5.
            if (item.Orientation == OrientationOptions.horizontal)
            {
                this.X1 = 0;
                this.Y1 = Convert.ToInt32(item.LineWidth / 2.0);
                this.X2 = item.LineLength;
                this.Y2 = Convert.ToInt32(item.LineWidth / 2.0);

                // Adjust control DimX, DimY accordingly to image dimensions
                item.DimX = item.LineLength;
                item.DimY = item.LineWidth;
            }
            else
            {
                // Any orientation other than horizontal is laid out vertically, with the same
                // values and X and Y swapped, so the box is LineWidth wide and LineLength tall.
                this.Y1 = 0;
                this.X1 = Convert.ToInt32(item.LineWidth / 2.0);
                this.Y2 = item.LineLength;
                this.X2 = Convert.ToInt32(item.LineWidth / 2.0);

                // Adjust control DimX, DimY accordingly to image dimensions
                item.DimX = item.LineWidth;
                item.DimY = item.LineLength;
            }
        }

        #endregion

        #region Event Handlers

        protected override void Self_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TouchPageLineItem item = null;
            base.Self_PropertyChanged(sender, e);
            // Only this instance's own ModelItem change triggers a layout; other notifications
            // reach only the base handler.
            if (sender == this)
            {
                item = this.ModelItem as TouchPageLineItem;
                if (item != null)
                {
                    if (e.PropertyName.Equals("ModelItem"))
                    {
                        this.UpdateControlDimension(item);
                        return;
                    }
                }
            }
        }

        // to communicate the changes back to model on new values
        protected override void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TouchPageLineItem item = sender as TouchPageLineItem;
            base.Model_PropertyChanged(sender, e);
            if (item != null)
            {
                String propName = e.PropertyName;
                // DimX and DimY, which UpdateControlDimension writes itself, are not in this list,
                // so those writes cannot lead back into it.
                if (propName.Equals("LineLength") || propName.Equals("LineWidth") || propName.Equals("Orientation"))
                {
                    this.UpdateControlDimension(item);
                    return;
                }
            }
        }

        #endregion
    }
}
