/*
 * Renders a text item's text into a bitmap sized to fit the text, and exposes it as TextBrush. The
 * constructor subscribes Self_PropertyChanged before it assigns the model, so the "ModelItem"
 * notification triggers the first render. It then subscribes to the model, whose FgColorName, Text
 * or any "Font…" property changes re-render. Each render writes the bitmap's pixel size back into
 * the model's DimX and DimY, so the item's size follows its text.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using TouchDesigner.Helper;
using TouchDesigner.Models;

namespace TouchDesigner.Controls.ViewModels
{
    class TextItemStaticViewModel : ItemViewModelBase
    {
        Brush textBrush;
        public Brush TextBrush
        {
            get { return textBrush; }
            set { SetProperty<Brush>(ref textBrush, value, "TextBrush"); }
        }

        /// <summary>
        /// Holds the last bitmap made by RefreshTextBrush; CreateTextImage uses a local of the same
        /// name and does not touch this field.
        /// </summary>
        BitmapSource textImage;

        internal TextItemStaticViewModel(TouchPageTextItem modelItem, Size containerSize) : base(containerSize)
        {
            //bind model
            //rect change of parent viewmodel will be called same time as this ctor
            //that means this should be called after derived ctor finished
            PropertyChanged += Self_PropertyChanged;
            ModelItem       = modelItem;
            ModelItem.PropertyChanged += Model_PropertyChanged;
        }

        /// <summary>
        /// Empty or null text returns null without changing DimX or DimY, so the item keeps its
        /// earlier size. Otherwise the text is drawn at (0, 0) on a bitmap sized to the text, and
        /// its pixel size becomes the model's size. A 120×30 bitmap, for example, sets DimX to 120
        /// and DimY to 30, while a failed render sets both to 0.
        /// </summary>
        internal BitmapSource CreateTextImage(TouchPageTextItem item)
        {
            BitmapSource textImage = null;

            if (string.IsNullOrEmpty(item.Text))
                return null;

            if (!string.IsNullOrEmpty(item.Text))                 
            {
                textImage = ImageHelper.RenderTextOntoSelfSizedBitmap(
                       new TextWithFormat
                       {
                           text            = item.Text,
                           fontFamilyName  = item.FontFamilyName,
                           emSize          = item.FontSize,
                           fgColorName     = item.FgColorName,
                           fontStyleName   = item.FontStyleName,
                           fontWeightName  = item.FontWeightName,
                           fontStretchName = item.FontStretchName,
                           position        = new Point(0, 0)
                       });

                if (textImage != null)
                {
                    // A DimX or DimY change does not match the name filter in
                    // Model_PropertyChanged, so writing the size here starts no further render.
                    item.DimX = textImage.PixelWidth;
                    item.DimY = textImage.PixelHeight;
                }
                else
                {
                    item.DimX = 0;
                    item.DimY = 0;
                }
            }

            return textImage;
        }

        internal void RefreshTextBrush(TouchPageTextItem item)
        {
            ImageBrush imageBrushSelf = null;

            try
            {
                textImage = CreateTextImage(item);
                if (textImage != null)
                {
                    imageBrushSelf             = new ImageBrush();
                    // With no stretch the text is drawn at its rendered pixel size rather than
                    // scaled to the element.
                    imageBrushSelf.Stretch     = Stretch.None;
                    imageBrushSelf.ImageSource = textImage;

                    TextBrush = imageBrushSelf;
                }
                else
                {
                    // Clearing the brush hides the text when nothing was rendered, for example
                    // when the text is empty.
                    TextBrush = null;
                }
            }
            catch(Exception e)
            {
                // If rendering throws, TextBrush keeps its previous value.
                Console.Error.WriteLine("RefreshTextBrush failed: " + e.Message);
            }
        }

        protected override void Self_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts only when the sender is a view model of this type whose model is a text item;
            // other senders are ignored.
            TextItemStaticViewModel controlItem = sender as TextItemStaticViewModel;
            TouchPageTextItem textItem = null;
            if (controlItem != null) textItem = controlItem.ModelItem as TouchPageTextItem;

            //model has been bound
            if (textItem != null && e.PropertyName.Equals("ModelItem"))
            {
                RefreshTextBrush(textItem);
            }
        }

        protected override void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            TouchPageTextItem textItem = sender as TouchPageTextItem;

            if (textItem != null)
            {
                // The filter limits re-rendering to properties that change how the text looks; any
                // property starting with "Font" counts, so new font settings are covered without
                // further changes.
                var propName = e.PropertyName;

                if (propName.Equals("FgColorName") ||
                    propName.Equals("Text") ||
                    propName.StartsWith("Font")
                    )
                {
                    RefreshTextBrush(textItem);
                }
            }
        }
    }
}
