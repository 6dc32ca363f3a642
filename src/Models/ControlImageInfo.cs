/*
 * Notifying model of one background image: its file name, a second internal file name, position,
 * size and a selection value, each set through SetProperty with its own property name. Assign
 * copies all seven values from another instance, and ClearAllBkImageRelations resets the image
 * values. ControlImageAndTextInfo extends both methods and calls these versions first.
 */
using System;

namespace TouchDesigner.Models
{
    /// <summary>
    /// Class that implements the visible image control. The image control contains one image.
    /// </summary>
    [Serializable]
    public class ControlImageInfo : ViewModelCore.ViewModelBase
    {
        #region member variables

        private string bkImageFile;
        /// <summary>
        /// Kept apart from BkImageFile, but the two are always copied and cleared together here.
        /// </summary>
        private string internalBkImageFile;
        private int bkImagePosX;
        private int bkImagePosY;
        private int bkImageDimX;
        private int bkImageDimY;
        /// <summary>
        /// Not part of the image relations: ClearAllBkImageRelations leaves it alone, and only
        /// Assign copies it.
        /// </summary>
        private int selectionValue;

        #endregion

        #region properties

        public string BkImageFile
        {
            get { return this.bkImageFile; }

            set
            {
                this.SetProperty(ref this.bkImageFile, value, "BkImageFile");
            }
        }

        public string InternalBkImageFile
        {
            get { return this.internalBkImageFile; }

            set
            {
                this.SetProperty(ref this.internalBkImageFile, value, "InternalBkImageFile");
            }
        }

        public int BkImagePosX
        {
            get { return this.bkImagePosX; }

            set
            {
                this.SetProperty(ref this.bkImagePosX, value, "BkImagePosX");
            }
        }

        public int BkImagePosY
        {
            get { return this.bkImagePosY; }

            set
            {
                this.SetProperty(ref this.bkImagePosY, value, "BkImagePosY");
            }
        }

        public int BkImageDimX
        {
            get { return this.bkImageDimX; }

            set
            {
                this.SetProperty(ref this.bkImageDimX, value, "BkImageDimX");
            }
        }

        public int BkImageDimY
        {
            get { return this.bkImageDimY; }

            set
            {
                this.SetProperty(ref this.bkImageDimY, value, "BkImageDimY");
            }
        }

        public int SelectionValue
        {
            get { return this.selectionValue; }

            set
            {
                this.SetProperty(ref this.selectionValue, value, "SelectionValue");
            }
        }
        #endregion

        #region constructor
        /// <summary>
        /// Until they are set, strings start as null and numbers as 0.
        /// </summary>
        public ControlImageInfo() : base()
        {
            // nothing to do here...
        }
        #endregion

        #region public methods
        /// <summary>
        /// Throws ArgumentNullException on null before any field changes. Otherwise each value goes
        /// through its setter, so every copied value raises a change notification.
        /// </summary>
        public void Assign(ControlImageInfo src)
        {
            if (src == null)
            {
                throw new ArgumentNullException();
            }

            this.BkImageFile = src.BkImageFile;
            this.InternalBkImageFile = src.InternalBkImageFile;
            this.BkImagePosX = src.BkImagePosX;
            this.BkImagePosY = src.BkImagePosY;
            this.BkImageDimX = src.BkImageDimX;
            this.BkImageDimY = src.BkImageDimY;
            this.SelectionValue = src.SelectionValue;
        }

        /// <summary>
        /// Virtual so the derived class can clear its own fields as well. File names become null
        /// and coordinates 0, while SelectionValue is kept.
        /// </summary>
        internal virtual void ClearAllBkImageRelations()
        {
            this.BkImageFile = null;
            this.InternalBkImageFile = null;
            this.BkImagePosX = 0;
            this.BkImagePosY = 0;
            this.BkImageDimX = 0;
            this.BkImageDimY = 0;
        }

        #endregion
    }
}
