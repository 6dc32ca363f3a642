/*
 * Base for non-interactive page items that carry one external image file and one internal image
 * file. Init has nothing to prepare. Only BkImageFile decides whether images are used and which
 * file is copied into the project.
 */
using System;
using System.Xml.Serialization;
using TouchDesigner.Helper;

namespace TouchDesigner.Models
{
    [Serializable]
    public abstract class TouchPageStaticItem : TouchPageItem
    {

        private string bkImageFile;
        private string internalBkImageFile;

        public virtual StaticItemType StaticModelType
        {
            get { return StaticItemType.StaticItemNone; }
        }
        public string BkImageFile
        {
            get { return bkImageFile; }
            set { SetProperty(ref bkImageFile, value); }
        }
        public string InternalBkImageFile
        {
            get { return internalBkImageFile; }
            set { SetProperty(ref internalBkImageFile, value); }
        }

        public TouchPageStaticItem() : base()
        {
        }

        /// <summary>
        /// Returns this unchanged; subclasses set their defaults in their constructors.
        /// </summary>
        public override TouchPageItem Init()
        {
            return this;
        }

        /// <summary>
        /// Reads the field directly. An empty string counts as no image, the same as null.
        /// </summary>
        public override bool ImagesUsed()
        {
            return !(string.IsNullOrEmpty(bkImageFile));
        }

        /// <summary>
        /// InternalBkImageFile is not copied here; only BkImageFile is passed on, together with
        /// imageSrcPath, to AppHelper.
        /// </summary>
        internal override void CopyExternalItemImages(string imageSrcPath, string dstPath)
        {
            if (!string.IsNullOrEmpty(BkImageFile))
            {
                AppHelper.CopyExternalImageFileToProject(AppHelper.BuildFullFilePathWithPath(BkImageFile, imageSrcPath), dstPath);
            }
        }
    }
}
