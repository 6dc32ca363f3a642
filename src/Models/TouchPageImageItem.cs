/*
 * Static image item that adds only its model type and a default 100 by 100 size to the static
 * base, whose BkImageFile and image copy logic it inherits.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace TouchDesigner.Models
{
    [Serializable]
    public class TouchPageImageItem : TouchPageStaticItem
    {
        [XmlIgnore]
        public override StaticItemType StaticModelType
        {
            get { return StaticItemType.StaticItemImage; }
        }

        public TouchPageImageItem()
        {
            DimX = 100;
            DimY = 100;

            base.PropertyChanged += new PropertyChangedEventHandler(Self_PropertyChanged);
        }

        /// <summary>
        /// Subscribed to the item's own PropertyChanged in the constructor. The body is empty, so
        /// changes have no extra effect here.
        /// </summary>
        internal void Self_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }
}
