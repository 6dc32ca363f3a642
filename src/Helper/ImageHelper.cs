/*
 * Static WPF imaging helpers that turn colors into raw byte sequences, read image dimensions,
 * decode files with optional downscaling, cropping and rotation, draw images, lines, rectangles
 * and text onto bitmaps, and write the results as PNG or raw .dat files. Every method is static
 * and no state is shared, so each call stands alone. Loaders open files with FileShare.Read and
 * decode with BitmapCacheOption.OnLoad, so the pixels stay usable after the stream is disposed.
 * Most Render methods follow one pattern: open a DrawingVisual, draw a background bitmap or a
 * transparent rectangle, draw the items, close the context, then render the visual into a Pbgra32
 * RenderTargetBitmap at 96 dpi. Load failures are written to standard error and rethrown, while
 * failures inside the drawing loops are written to standard error and swallowed, so a partly drawn
 * bitmap is still returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;

namespace TouchDesigner.Helper
{
    /// <summary>
    /// Holds only static methods and no fields, so it is used without creating an instance.
    /// </summary>
    class ImageHelper
    {
        /// <summary>
        /// Packs a color's channels into 3 bytes, or 4 when transparency is set, for raw pixel
        /// output. Without invers the order is R, G, B and then A; with invers it is B, G, R and
        /// then A, so alpha is last in both orders. Example: Color A=128, R=10, G=20, B=30 with
        /// invers and transparency gives {30, 20, 10, 128}.
        /// </summary>
        public static byte[] GetColorAsByteSequence(Color color, bool invers, bool transparency = false)
        {
            byte[] bArr = null;

            // The array length depends only on transparency: 4 bytes leaves room for alpha, and 3
            // bytes drops it, so callers writing packed 24-bit rows get exactly three bytes per
            // pixel.
            if (transparency)
            {
                bArr = new byte[4];
            }
            else
            {
                bArr = new byte[3];
            }
            if (transparency)
            {
                // invers reverses only the three color bytes; alpha keeps index 3 in either order.
                if (invers)
                {
                    bArr[3] = color.A; 
                    bArr[2] = color.R;
                    bArr[1] = color.G;
                    bArr[0] = color.B;
                }
                else
                {
                    bArr[0] = color.R;
                    bArr[1] = color.G;
                    bArr[2] = color.B;
                    bArr[3] = color.A;
                }
            }
            else 
            {
                if (invers)
                {
                    bArr[2] = color.R;
                    bArr[1] = color.G;
                    bArr[0] = color.B;
                 }
                else  
                {
                    bArr[0] = color.R;
                    bArr[1] = color.G;
                    bArr[2] = color.B;
                 }
            }

            return bArr;
        }

        /// <summary>
        /// Always returns 4 bytes, unlike GetColorAsByteSequence. Here the default order (invers
        /// false) is B, G, R and invers gives R, G, B, which is the opposite meaning of invers in
        /// the other method. With transparency the fourth byte holds 255 minus alpha; without it
        /// the fourth byte is 0.
        /// </summary>
        public static byte[] GetColorAsSeggerByteSequence(Color color, bool invers, bool transparency = true)
        {
            byte[] bArr = null;

            bArr = new byte[4];

            if (transparency)
            {
                if (invers)
                {
                    bArr[3] = color.A;
                    bArr[2] = color.B;
                    bArr[1] = color.G;
                    bArr[0] = color.R;
                }
                else
                {
                    bArr[0] = color.B;
                    bArr[1] = color.G;
                    bArr[2] = color.R;
                    bArr[3] = color.A;
                }
                // Alpha is stored inverted: an opaque color (A=255) yields 0, a fully transparent
                // one (A=0) yields 255, and A=200 gives 55.
                bArr[3] = (byte)(255 - bArr[3]);
            }
            else
            {
                if (invers)
                {
                    bArr[2] = color.B;
                    bArr[1] = color.G;
                    bArr[0] = color.R;
                }
                else
                {
                    bArr[0] = color.B;
                    bArr[1] = color.G;
                    bArr[2] = color.R;
                }
                // The fourth byte is still written, as 0, so every result from this method has the
                // same 4-byte length.
                bArr[3] = 0;
            }

            return bArr;
        }

        /// <summary>
        /// Reads only the pixel dimensions of the image at the URI. DelayCreation defers decoding,
        /// so only the header is needed for PixelWidth and PixelHeight. The returned Size holds
        /// pixels, not device-independent units, so DPI metadata in the file does not change it.
        /// </summary>
        public static Size GetImageSize(Uri srcFileUri)
        {
            if(null == srcFileUri)
            {
                throw new ArgumentNullException();
            }
            Size imageSize = new Size();
            try
            {
                BitmapFrame bfSrc = BitmapFrame.Create(srcFileUri, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                int picWidth = bfSrc.PixelWidth;
                int picHeight = bfSrc.PixelHeight;

                imageSize = new Size(picWidth, picHeight);
            }
            catch (Exception ex)
            {
                // Errors such as a missing file or an unsupported format are logged to standard
                // error and then rethrown unchanged, so callers still see the original exception.
                Console.Error.WriteLine("Can't open image file: " + ex.Message);
                throw;
            }

            return imageSize;
        }
        /// <summary>
        /// Same as the URI overload, but it opens the file itself with FileShare.Read so that a
        /// file opened for reading elsewhere can still be measured. Both null and empty paths raise
        /// ArgumentNullException.
        /// </summary>
        public static Size GetImageSize(string srcFilePath)
        {
            if (string.IsNullOrEmpty(srcFilePath))
            {
                throw new ArgumentNullException();
            }
            Size imageSize = new Size();
            try
            {
                int picWidth, picHeight;
                using (FileStream fsSrc = new FileStream(srcFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The frame is used only inside the using block; width and height are read
                    // before the stream is disposed.
                    BitmapFrame bfSrc = BitmapFrame.Create(fsSrc, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                    picWidth = bfSrc.PixelWidth;
                    picHeight = bfSrc.PixelHeight;

                    imageSize = new Size(picWidth, picHeight);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Can't open image file: " + ex.Message);
                throw;
            }

            return imageSize;
        }

        /// <summary>
        /// Scales any ImageSource to exactly width by height pixels, ignoring aspect ratio, by
        /// drawing it into a rectangle of that size and rendering at 96 dpi, where one
        /// device-independent unit equals one pixel. Example: a 400x300 source with 200 and 200
        /// gives a horizontally squeezed 200x200 frame.
        /// </summary>
        public static BitmapFrame CreateResizedImage(ImageSource source, int width, int height)
        {
            Rect rect = new Rect(0, 0, width, height);

            DrawingGroup group = new DrawingGroup();
            // HighQuality scaling is set on the group that holds the drawing, so it applies when
            // the ImageDrawing is scaled during Render.
            RenderOptions.SetBitmapScalingMode(group, BitmapScalingMode.HighQuality);
            group.Children.Add(new ImageDrawing(source, rect));

            DrawingVisual drawingVisual = new DrawingVisual();
            // The drawing context must be closed, here by the using block, before Render is
            // called; an open visual has no content to render.
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                drawingContext.DrawDrawing(group);

            RenderTargetBitmap resizedImage = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
            resizedImage.Render(drawingVisual);

            return BitmapFrame.Create(resizedImage);
        }
        /// <summary>
        /// Convenience overload that decodes without rotation.
        /// </summary>
        public static BitmapFrame CreateResizedImage(string srcFilePath, int dstWidth, int dstHeight, Stretch stretch, bool scaleToMatch)
        {
            return CreateResizedImage(srcFilePath, dstWidth, dstHeight, stretch, scaleToMatch, Rotation.Rotate0);
        }
        /// <summary>
        /// Loads a file and decodes it at a size chosen from stretch and scaleToMatch, with
        /// optional rotation and cropping. The file is opened twice: once to read its dimensions,
        /// once for the decode. Uniform and UniformToFill set only one of DecodePixelWidth and
        /// DecodePixelHeight, so the decoder keeps the aspect ratio. Fill sets both and distorts
        /// the image, and Stretch.None sets neither and keeps the original size. Errors are logged
        /// and rethrown.
        /// </summary>
        public static BitmapFrame CreateResizedImage(string srcFilePath, int dstWidth, int dstHeight, Stretch stretch, bool scaleToMatch, Rotation rotate)
        {
            BitmapImage srcBitmapImage = null;
            BitmapFrame bf = null;

            int srcWidth, srcHeight;
            bool widthFixed = false;
            bool heightFixed = false;
            bool skipResizing = false;

            try
            {
                using (FileStream fsSrc = new FileStream(srcFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // DelayCreation again reads only the dimensions; the real decode happens later
                    // with the chosen decode sizes.
                    BitmapFrame bfSrc = BitmapFrame.Create(fsSrc, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                    srcWidth = bfSrc.PixelWidth;
                    srcHeight = bfSrc.PixelHeight;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Can't open image file: " + ex.Message);
                throw;
            }

            // Without scaleToMatch, an image that already fits inside the destination in both
            // directions is never enlarged. Example: a 300x200 source into 400x400 keeps 300x200.
            if (!scaleToMatch && dstWidth >= srcWidth && dstHeight >= srcHeight)
            {
                skipResizing = true;
            }
            if (!skipResizing)
            {
                // Fill sets both decode sizes whenever resizing is not skipped, including
                // upscaling when scaleToMatch is set.
                if (stretch.Equals(Stretch.Fill))
                {
                    heightFixed = true;
                    widthFixed = true;
                }
             else if (dstWidth<srcWidth || dstHeight<srcHeight) {
                    if (dstWidth < srcWidth && dstHeight < srcHeight)
                    {
                        // The larger ratio marks the side that must shrink more. Uniform fixes
                        // that side, so the other side ends up smaller and the whole image fits;
                        // UniformToFill fixes the other side, so the result covers the
                        // destination. Example: 800x600 into 400x400 gives 2.0 > 1.5, so Uniform
                        // decodes to 400x300 and UniformToFill to about 533x400.
                        if ((double)srcWidth / (double)dstWidth > (double)srcHeight / (double)dstHeight)
                        {
                            if (stretch.Equals(Stretch.Uniform))
                            {
                                widthFixed = true;
                            }
                            else if (stretch.Equals(Stretch.UniformToFill))
                            {
                                heightFixed = true;
                            }
                        }
                        else
                        {
                            if (stretch.Equals(Stretch.Uniform))
                            {
                                heightFixed = true;
                            }
                            else if (stretch.Equals(Stretch.UniformToFill))
                            {
                                widthFixed = true;
                            }
                        }
                    }
                    else if (dstWidth < srcWidth)
                    {
                        if (stretch.Equals(Stretch.Uniform))
                        {
                            widthFixed = true;
                        }
                        else if (stretch.Equals(Stretch.UniformToFill))
                        {
                            heightFixed = true;
                        }
                    }
                    else // (dstHeight < srcHeight)
                    {
                        if (stretch.Equals(Stretch.Uniform))
                        {
                            heightFixed = true;
                        }
                        else if (stretch.Equals(Stretch.UniformToFill))
                        {
                            widthFixed = true;
                        }
                    }
                }
                else if (scaleToMatch && dstWidth > srcWidth && dstHeight > srcHeight)
                {
                    if ((double)srcWidth / (double)dstWidth > (double)srcHeight / (double)dstHeight)
                    {
                        if (stretch.Equals(Stretch.Uniform))
                        {
                            widthFixed = true;
                        }
                        else if (stretch.Equals(Stretch.UniformToFill))
                        {
                            heightFixed = true;
                        }
                    }
                    else
                    {
                        if (stretch.Equals(Stretch.Uniform))
                        {
                            heightFixed = true;
                        }
                        else if (stretch.Equals(Stretch.UniformToFill))
                        {
                            widthFixed = true;
                        }
                    }
                }
            }

            try
            {
                int img_width = 0;
                int img_height = 0;

                // The file is opened again because the first stream was disposed after its
                // dimensions were read.
                using (FileStream fsSrc = new FileStream(srcFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {

                    srcBitmapImage = new BitmapImage();
                    srcBitmapImage.BeginInit();
                    // OnLoad decodes the whole image during EndInit, so the BitmapImage stays
                    // usable after the using block disposes the stream.
                    srcBitmapImage.CacheOption = BitmapCacheOption.OnLoad;

                    if (widthFixed)
                    {
                        // Setting only one decode size lets the decoder compute the other from the
                        // aspect ratio.
                        srcBitmapImage.DecodePixelWidth = dstWidth;
                    }
                    if (heightFixed)
                    {
                        srcBitmapImage.DecodePixelHeight = dstHeight;
                    }
                    // Like every other BitmapImage property, Rotation must be set between
                    // BeginInit and EndInit to take effect in the decode.
                    srcBitmapImage.Rotation = rotate;

                    srcBitmapImage.StreamSource = fsSrc;
                    srcBitmapImage.EndInit();
                    img_width = srcBitmapImage.PixelWidth;
                    img_height = srcBitmapImage.PixelHeight;
                }

                // With scaleToMatch, an oversized decode such as a UniformToFill result is cut to
                // the destination size from the top-left corner. Without it, the decoded image is
                // returned at whatever size it has.
                if (scaleToMatch)
                {
                    if (img_width > dstWidth || img_height > dstHeight)
                    {
                        // Example: a 533x400 decode cropped to 400x400 keeps columns 0 to 399 and
                        // drops the right side.
                        bf = BitmapFrame.Create(new CroppedBitmap(srcBitmapImage, new Int32Rect(0, 0, dstWidth, dstHeight)));
                    }
                    else
                    {
                        bf = BitmapFrame.Create(srcBitmapImage);
                    }
                }
                else
                {
                    bf = BitmapFrame.Create(srcBitmapImage);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Can't open image file: " + ex.Message);
                throw;
            }

            return bf;
        }

        /// <summary>
        /// Paints a width by height rectangle with the brush and renders it into a Pbgra32
        /// RenderTargetBitmap at the given dpi; that Pbgra32 render target is what the method
        /// returns.
        /// </summary>
        public static BitmapSource BitmapSourceFromBrush(Brush drawingBrush, int width, int height, PixelFormat userPixelFormat, int dpi = 96)
        {
            PixelFormat rgbaPixelFormat = PixelFormats.Pbgra32;
            RenderTargetBitmap bmp = new RenderTargetBitmap(width, height, dpi, dpi, rgbaPixelFormat);

            DrawingVisual drawVisual = new DrawingVisual();

            // The using block closes the context before Render; a visual that is still open would
            // render nothing.
            using (DrawingContext drawingContext = drawVisual.RenderOpen())
            {
                drawingContext.DrawRectangle(drawingBrush, null, new Rect(0, 0, width, height));
            }
            bmp.Render(drawVisual);

            if (userPixelFormat != rgbaPixelFormat)
            {
                FormatConvertedBitmap formattedBitmap = new FormatConvertedBitmap(bmp, userPixelFormat, null, 0);
            }

            return bmp;
        }

        /// <summary>
        /// Loads an image file fully into memory and writes it as a PNG converted to Bgr24, so any
        /// alpha channel is discarded. Returns the written path, with ".png" appended when
        /// dstFilePath lacks it.
        /// </summary>
        public static string Save24BitPng(string srcFilePath, string dstFilePath)
        {
            BitmapImage srcBitmapImage = null;
            PixelFormat userPixelFormat = PixelFormats.Bgr24;

            try
            {
                using (FileStream fsSrc = new FileStream(srcFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {

                    srcBitmapImage = new BitmapImage();
                    srcBitmapImage.BeginInit();
                    srcBitmapImage.CacheOption = BitmapCacheOption.OnLoad;

                    srcBitmapImage.StreamSource = fsSrc;
                    srcBitmapImage.EndInit();
                    // Freezing makes the decoded bitmap immutable, which also allows it to be used
                    // from other threads.
                    srcBitmapImage.Freeze();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Can't open image file: " + ex.Message);
                throw;
            }

            return SavePng(srcBitmapImage, dstFilePath, userPixelFormat);
        }

        /// <summary>
        /// Converts the image to userPixelFormat through FormatConvertedBitmap and encodes it as a
        /// single-frame PNG. The extension check is case-sensitive, so "a.PNG" becomes "a.PNG.png".
        /// FileMode.Create overwrites an existing file. Returns the final path.
        /// </summary>
        public static string SavePng(BitmapSource image, string filePath, PixelFormat userPixelFormat)
        {
            if (!filePath.EndsWith(".png"))
            {
                filePath += ".png";
            }

            // BeginInit and EndInit bracket the property setup; the pixels are converted when the
            // encoder reads them during Save.
            FormatConvertedBitmap fcBitmap = new FormatConvertedBitmap();
            fcBitmap.BeginInit();
            fcBitmap.Source = image;
            fcBitmap.DestinationFormat = userPixelFormat;
            fcBitmap.EndInit();

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(fcBitmap));

            try
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                    encoder.Save(fileStream);
            }
            catch (Exception ex)
            {
                // Only the path is logged, not the exception message; the original exception is
                // rethrown.
                Console.Error.WriteLine("File saving failed: " + filePath);
                throw;
            }

            return filePath;
        }

        /// <summary>
        /// Saves with the fewest bits that keep the data. Images already in Bgra32, Pbgra32, Bgr32
        /// or Bgr24 are written in their own format. Cmyk32, Prgba64 and Rgba64 are converted to
        /// Bgra32, and every other format, for example Gray8 or Indexed8, is converted to Bgr24. A
        /// null image returns null and writes nothing.
        /// </summary>
        public static string SaveMin24BitPng(BitmapSource image, string filePath)
        {
            bool need32BitPng = true;
            // Bgr24 is the fallback target for every format not named in the checks below.
            PixelFormat userPixelFormat = PixelFormats.Bgr24;
            if (null == image)
            {
                return null;
            }
            // Despite the flag's name, false here means the image is saved without any conversion.
            if (image.Format == PixelFormats.Bgra32 || image.Format == PixelFormats.Pbgra32
                || image.Format == PixelFormats.Bgr32 || image.Format == PixelFormats.Bgr24)
            {
                need32BitPng = false;
            }
            else if (image.Format == PixelFormats.Cmyk32
                || image.Format == PixelFormats.Prgba64 || image.Format == PixelFormats.Rgba64)
            {
                userPixelFormat = PixelFormats.Bgra32;
            }
            if (need32BitPng)
            {
                return SavePng(image, filePath, userPixelFormat);
            }
            else
            {
                return SavePng(image, filePath);
            }
        }

        /// <summary>
        /// Wraps the source in a frame and saves it without format conversion.
        /// </summary>
        public static string SavePng(BitmapSource image, string filePath)
        {
            return SavePng(BitmapFrame.Create(image), filePath);
        }

        /// <summary>
        /// Writes a single frame as PNG. FileShare.ReadWrite lets other handles read or write the
        /// file while it is being saved. The extension rule is the same case-sensitive one as in
        /// the other SavePng.
        /// </summary>
        public static string SavePng(BitmapFrame frame, string filePath)
        {
            BitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(frame);
            if (!filePath.EndsWith(".png"))
            {
                filePath += ".png";
            }

            try
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                    encoder.Save(fileStream);

                encoder.Frames.RemoveAt(0);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("File saving failed: " + filePath);
                throw;
            }

            return filePath;
        }

        /// <summary>
        /// Writes the bytes as they are, with no header or conversion, to a file ending in ".dat"
        /// (appended when missing, case-sensitively), overwriting any existing file. A null array
        /// fails inside the try, where the error is logged and rethrown.
        /// </summary>
        public static string SaveSeggerDat(byte[] imageBytes, string filePath)
        {
            if (!filePath.EndsWith(".dat"))
            {
                filePath += ".dat";
            }

            try
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                    fileStream.Write(imageBytes, 0, imageBytes.Length);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("File saving failed: " + filePath);
                throw;
            }

            return filePath;
        }

        /// <summary>
        /// Creates a transparent pixelWidth by pixelHeight canvas and draws the image file onto it
        /// at origin, at the image's own pixel size. Parts that fall outside the canvas, including
        /// at negative origins, are clipped. Non-positive sizes and null or empty paths raise
        /// ArgumentNullException before anything is loaded.
        /// </summary>
        public static RenderTargetBitmap RenderImageOntoFixSizedBitmap(int pixelWidth, int pixelHeight, string srcFilePath, Point origin)
        {
            if (pixelWidth <= 0 || pixelHeight <= 0)
            {
                throw new ArgumentNullException();
            }
            if (string.IsNullOrEmpty(srcFilePath))
            {
                throw new ArgumentNullException();
            }

            Rect r1;
            BitmapImage sourceImage;
            DrawingVisual v = new DrawingVisual();
            // The drawing context stays open while the file loads; the finally below closes it
            // once the image has been drawn.
            DrawingContext cb = v.RenderOpen();

            sourceImage = null;
            try
            {
                using (FileStream fsSrc1 = new FileStream(srcFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {

                    sourceImage = new BitmapImage();
                    sourceImage.BeginInit();
                    sourceImage.StreamSource = fsSrc1;
                    sourceImage.CacheOption = BitmapCacheOption.OnLoad;
                    sourceImage.EndInit();
                    sourceImage.Freeze();

                    r1 = new Rect();
                    r1.X = origin.X;
                    r1.Y = origin.Y;
                    // Using PixelWidth and PixelHeight rather than Width and Height places the
                    // image pixel for pixel at 96 dpi, whatever DPI the file stores. Example: a
                    // 300 dpi file 600 pixels wide is drawn 600 units wide, not 192.
                    r1.Width = sourceImage.PixelWidth;
                    r1.Height = sourceImage.PixelHeight;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Can't open image file: " + ex.Message);
                throw;
            }

            if (null != sourceImage)
            {
                try
                {
                    // Exceptions from DrawImage reach the caller, and the finally still closes the
                    // context.
                    cb.DrawImage(sourceImage, r1);
                }
                catch (Exception ex)
                {
                    throw;
                }
                finally
                {
                    cb.Close();
                }
            }

            // Rendering happens only after the context is closed; at 96 dpi each drawing unit
            // equals one output pixel.
            RenderTargetBitmap b = new RenderTargetBitmap(pixelWidth, pixelHeight, 96, 96, PixelFormats.Pbgra32);  // default dpi is 96
            b.Render(v);

            return b;
        }
        /// <summary>
        /// Draws the image file on top of targetBm and returns a new bitmap with targetBm's pixel
        /// size; targetBm itself is not changed. The background is drawn first, so the overlay
        /// appears above it.
        /// </summary>
        public static RenderTargetBitmap RenderImageOntoFixSizedBitmap(BitmapImage targetBm, string srcFilePath, Point origin)
        {
            if (null == targetBm)
            {
                throw new ArgumentNullException();
            }
            if (string.IsNullOrEmpty(srcFilePath))
            {
                throw new ArgumentNullException();
            }

            Rect r1;
            BitmapImage sourceImage;
            DrawingVisual v = new DrawingVisual();
            DrawingContext cb = v.RenderOpen();
            // Drawing the background at its pixel size makes the output match targetBm pixel for
            // pixel.
            cb.DrawImage(targetBm, new Rect(0, 0, targetBm.PixelWidth, targetBm.PixelHeight));

            sourceImage = null;
            try
            {
                using (FileStream fsSrc1 = new FileStream(srcFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {

                    sourceImage = new BitmapImage();
                    sourceImage.BeginInit();
                    sourceImage.StreamSource = fsSrc1;
                    sourceImage.CacheOption = BitmapCacheOption.OnLoad;
                    sourceImage.EndInit();
                    sourceImage.Freeze();

                    r1 = new Rect();
                    r1.X = origin.X;
                    r1.Y = origin.Y;
                    r1.Width = sourceImage.PixelWidth;
                    r1.Height = sourceImage.PixelHeight;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Can't open image file: " + ex.Message);
                throw;
            }

            if (null != sourceImage)
            {
                try
                {
                    cb.DrawImage(sourceImage, r1);
                }
                catch (Exception ex)
                {
                    throw;
                }
                finally
                {
                    cb.Close();
                }
            }

            RenderTargetBitmap b = new RenderTargetBitmap(targetBm.PixelWidth, targetBm.PixelHeight, 96, 96, PixelFormats.Pbgra32);  // default dpi is 96
            b.Render(v);

            return b;
        }

        /// <summary>
        /// Draws each listed image on top of targetBm at its own position, in list order, so later
        /// entries cover earlier ones. Entries with an empty file name are skipped, and a null or
        /// empty list returns null. When srcPath is set, file names are combined with it;
        /// Path.Combine returns a name that is already absolute unchanged.
        /// </summary>
        public static RenderTargetBitmap RenderImageOntoFixSizedBitmap(BitmapImage targetBm, string srcPath, List<ImageFileWithPosition> imageInfoList)
        {
            Point p;
            string filePath;
            string tagPath = null;
            bool usingPath = false;

            if (null == targetBm)
            {
                throw new ArgumentNullException();
            }
            if (null == imageInfoList || imageInfoList.Count() == 0)
            {
                return null;
            }

            // An empty srcPath means each file name is used exactly as given.
            if (!string.IsNullOrEmpty(srcPath))
            {
                usingPath = true;
            }

            Rect r1;
            BitmapImage sourceImage;
            DrawingVisual v = new DrawingVisual();
            DrawingContext cb = v.RenderOpen();
            cb.DrawImage(targetBm, new Rect(0, 0, targetBm.PixelWidth, targetBm.PixelHeight));

            try
            {
                foreach (ImageFileWithPosition iData in imageInfoList)
                {
                    filePath = iData.file;
                    if (string.IsNullOrEmpty(filePath))
                    {
                        continue;
                    }
                    if (usingPath)
                    {
                        tagPath = Path.Combine(srcPath, filePath);
                    }
                    else
                    {
                        tagPath = filePath;       // use the absolute path.
                    }
                    p = iData.position;

                    sourceImage = null;
                    // A load failure is logged here and rethrown to the outer catch, which logs it
                    // again and ends the loop. Images already drawn stay, and the bitmap is still
                    // rendered and returned.
                    try
                    {
                        using (FileStream fsSrc1 = new FileStream(tagPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {

                            sourceImage = new BitmapImage();
                            sourceImage.BeginInit();
                            sourceImage.StreamSource = fsSrc1;
                            sourceImage.CacheOption = BitmapCacheOption.OnLoad;
                            sourceImage.EndInit();
                            sourceImage.Freeze();

                            r1 = new Rect();
                            r1.X = p.X;
                            r1.Y = p.Y;
                            r1.Width = sourceImage.PixelWidth;
                            r1.Height = sourceImage.PixelHeight;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("Can't open image file: " + ex.Message);
                        throw;
                    }

                    if (null != sourceImage)
                    {
                        // When no exception was raised, sourceImage is set here, because loading
                        // either completes or throws.
                        cb.DrawImage(sourceImage, r1);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                // Closing in finally lets the partly drawn visual be rendered even after a
                // failure.
                cb.Close();
            }

            RenderTargetBitmap b = new RenderTargetBitmap(targetBm.PixelWidth, targetBm.PixelHeight, 96, 96, PixelFormats.Pbgra32);  // default dpi is 96
            b.Render(v);

            return b;
        }

        /// <summary>
        /// Draws each line over a copy of srcBm and returns a new bitmap with srcBm's pixel size. A
        /// null srcBm throws before drawing starts. A null list or a bad color name is caught and
        /// logged, and whatever was drawn up to then is kept.
        /// </summary>
        public static RenderTargetBitmap RenderLineOntoFixSizedBitmap(BitmapImage srcBm, List<ItemLine> itemList)
        {
            Pen pen = null;
            int iw = srcBm.PixelWidth;
            int ih = srcBm.PixelHeight;

            DrawingVisual v = new DrawingVisual();
            DrawingContext cb = v.RenderOpen();
            cb.DrawImage(srcBm, new Rect(0, 0, srcBm.PixelWidth, srcBm.PixelHeight));

            try
            {
                foreach (ItemLine iData in itemList)
                {
                    // The pen color comes from bgColorName, which ColorConverter accepts as a name
                    // or a "#AARRGGBB" string. An empty name falls back to Transparent, which
                    // makes an invisible line. lineWidth is in device-independent units, which
                    // equal pixels at 96 dpi.
                    pen = new Pen(new SolidColorBrush((Color)ColorConverter.ConvertFromString(
                        (string.IsNullOrEmpty(iData.bgColorName)?"Transparent":iData.bgColorName))), iData.lineWidth);

                    cb.DrawLine(pen, iData.p1, iData.p2);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                cb.Close();
            }

            RenderTargetBitmap b = new RenderTargetBitmap(iw, ih, 96, 96, PixelFormats.Pbgra32);  // default dpi is 96
            b.Render(v);

            return b;
        }

        /// <summary>
        /// Same pattern as the line overload, for rounded rectangles. The fill comes from
        /// bgColorName (Transparent by default, so only the outline shows) and the outline from
        /// fgColorName (Black by default) with width lineWidth. Corner radii of 0 give square
        /// corners.
        /// </summary>
        public static RenderTargetBitmap RenderRectangleOntoFixSizedBitmap(BitmapImage srcBm, List<ItemRectangle> itemList)
        {
            string colorName;
            Brush brush = null;
            Pen pen = null;
            int iw = srcBm.PixelWidth;
            int ih = srcBm.PixelHeight;

            DrawingVisual v = new DrawingVisual();
            DrawingContext cb = v.RenderOpen();
            cb.DrawImage(srcBm, new Rect(0, 0, srcBm.PixelWidth, srcBm.PixelHeight));

            try
            {
                foreach (ItemRectangle iData in itemList)
                {
                    colorName = string.IsNullOrEmpty(iData.bgColorName) ? "Transparent" : iData.bgColorName;
                    Color edgeColor = (Color)ColorConverter.ConvertFromString(string.IsNullOrEmpty(iData.fgColorName) ? "Black" : iData.fgColorName);
                    brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorName));
                    pen = new Pen(new SolidColorBrush(edgeColor), iData.lineWidth);
                    cb.DrawRoundedRectangle(brush, pen, iData.rectangle, iData.cornerRadiusX, iData.cornerRadiusY);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                cb.Close();
            }

            RenderTargetBitmap b = new RenderTargetBitmap(iw, ih, 96, 96, PixelFormats.Pbgra32);  // default dpi is 96
            b.Render(v);

            return b;
        }

        /// <summary>
        /// Draws one text block onto a copy of targetBm. It returns null for null text data and
        /// throws for a null targetBm. A single line is drawn at position; several lines are
        /// stacked downward from position, each centered horizontally within the widest line.
        /// Failures when parsing font or color names are caught and logged, leaving only the
        /// background.
        /// </summary>
        public static RenderTargetBitmap RenderTextOntoFixSizedBitmap(BitmapSource targetBm, TextWithFormat textWithFormat)
        {
            Point p;
            string strText;
            double fontSize;
            FontWeight fontWeight;
            FontStyle fontStyle;
            FontStretch fontStretch;
            Brush brush = null;
            Typeface typeface;
            FormattedText formattedText = null;

            // The separators are a real line feed plus the two-character text sequences
            // backslash-n and backslash-r-backslash-n, so line breaks typed as escaped text also
            // split. A CR-LF pair splits only at the LF, which leaves the CR at the end of the
            // earlier line.
            string[] splitter = { "\n", "\\n", "\\r\\n" };
            string[] split_array = null;
            double vLineSpace = 0;
            Point p2;
            double temp_w = 0;
            double total_w = 0, total_h = 0;

            if (null == targetBm)
            {
                throw new ArgumentNullException();
            }
            if (null == textWithFormat)
            {
                return null;
            }

            DrawingVisual v = new DrawingVisual();
            DrawingContext cb = v.RenderOpen();
            // The background is drawn at targetBm's pixel size, and the output size below comes
            // from the same values, so the two match.
            cb.DrawImage(targetBm, new Rect(0, 0, targetBm.PixelWidth, targetBm.PixelHeight));

            try
            {
                strText = textWithFormat.text;
                if (!string.IsNullOrEmpty(strText))
                {
                    p = textWithFormat.position;

                    // Font sizes of 1 or less, including 0 from an unset value, fall back to 12.
                    fontSize = textWithFormat.emSize>1? textWithFormat.emSize:12;

                    fontStyle = (FontStyle)new FontStyleConverter().ConvertFromString(textWithFormat.fontStyleName);
                    fontWeight = (FontWeight)new FontWeightConverter().ConvertFromString(textWithFormat.fontWeightName);
                    fontStretch = (FontStretch)new FontStretchConverter().ConvertFromString(textWithFormat.fontStretchName);
                    // Only a null name selects black; any other string, including an empty one, is
                    // parsed by ColorConverter.
                    Color fgColor = textWithFormat.fgColorName==null ? Colors.Black : (Color)ColorConverter.ConvertFromString(textWithFormat.fgColorName);

                    typeface = new Typeface(new FontFamily(textWithFormat.fontFamilyName), fontStyle, fontWeight, fontStretch);

                    brush = new SolidColorBrush(fgColor);

                    // RemoveEmptyEntries drops blank lines, so two line feeds in a row give no gap
                    // between lines. When the text holds nothing but separators the array is
                    // empty, and the single-line branch draws the raw text.
                    split_array = strText.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                    if(split_array.Length > 1)
                    { 
                        total_h = 0;
                        temp_w = 0;
                        total_w = 0;
                        // First pass: measure each line to find the widest ink width (Width minus
                        // both overhangs) and the summed height. vLineSpace is 0, so the lines
                        // touch.
                        for (int i = 0; i < split_array.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(split_array[i]))
                            {
                                formattedText = new FormattedText(split_array[i], System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, fontSize, brush);
                                total_h += formattedText.Height + vLineSpace;
                                temp_w = formattedText.Width - formattedText.OverhangLeading - formattedText.OverhangTrailing;
                                if (temp_w > total_w)
                                {
                                    total_w = temp_w;
                                }
                            }
                        }
                        if (total_h > 0)
                        {
                            total_h -= vLineSpace;
                        }
                    }
                    else
                    {
                        formattedText = new FormattedText(strText, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, fontSize, brush);
                        total_h = formattedText.Height;
                    }

                    if (null != formattedText)
                    {
                        // This checks the same condition as the measuring step, so both passes
                        // work on the same list of lines.
                        if (split_array.Length > 1)
                        {
                            temp_w = 0;
                            p2 = new Point(p.X, p.Y);
                            for (int i = 0; i < split_array.Length; i++)
                            {
                                if (!string.IsNullOrEmpty(split_array[i]))
                                {
                                    formattedText = new FormattedText(split_array[i], System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, fontSize, brush);
                                    temp_w = formattedText.Width - formattedText.OverhangLeading - formattedText.OverhangTrailing;
                                    p2.X = p.X + (total_w - temp_w) / 2;
                                    cb.DrawText(formattedText, p2);
                                    // Each line starts directly below the one before, moved down
                                    // by that line's own height.
                                    p2.Y += formattedText.Height + vLineSpace;
                                }
                            }
                        }
                        else
                        {
                            cb.DrawText(formattedText, p);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                cb.Close();
            }

            RenderTargetBitmap b = new RenderTargetBitmap(targetBm.PixelWidth, targetBm.PixelHeight, 96, 96, PixelFormats.Pbgra32);  // default dpi is 96
            b.Render(v);

            return b;
        }
        /// <summary>
        /// List version of the text overload: each entry with text is drawn onto a copy of srcBm in
        /// list order. A null or empty list returns null, and a null srcBm throws. The first entry
        /// that fails ends the loop, and entries drawn before it remain.
        /// </summary>
        public static RenderTargetBitmap RenderTextOntoFixSizedBitmap(BitmapImage srcBm, List<TextWithFormat> textWithFormatList)
        {
            Point p;
            string strText;
            double fontSize;
            FontWeight fontWeight;
            FontStyle fontStyle;
            FontStretch fontStretch;
            Brush brush = null;
            Typeface typeface;
            FormattedText formattedText = null;

            string[] splitter = { "\n", "\\n", "\\r\\n" };
            string[] split_array = null;
            double vLineSpace = 0;
            Point p2;
            double temp_w=0;
            double total_w=0, total_h=0;

            if (null == textWithFormatList || textWithFormatList.Count() == 0)
            {
                return null;
            }

            int iw = srcBm.PixelWidth;
            int ih = srcBm.PixelHeight;

            DrawingVisual v = new DrawingVisual();
            DrawingContext cb = v.RenderOpen();
            cb.DrawImage(srcBm, new Rect(0, 0, srcBm.PixelWidth, srcBm.PixelHeight));

            try
            {
                foreach (TextWithFormat tData in textWithFormatList)
                {
                    strText = tData.text;
                    // Entries with null or empty text are skipped, and the next entry is drawn.
                    if (string.IsNullOrEmpty(strText))
                    {
                        continue;
                    }
                    p = tData.position;

                    fontSize = tData.emSize>1? tData.emSize : 12;

                    fontStyle = (FontStyle)new FontStyleConverter().ConvertFromString(tData.fontStyleName);
                    fontWeight = (FontWeight)new FontWeightConverter().ConvertFromString(tData.fontWeightName);
                    fontStretch = (FontStretch)new FontStretchConverter().ConvertFromString(tData.fontStretchName);
                    Color fgColor = tData.fgColorName==null? Colors.Black : (Color)ColorConverter.ConvertFromString(tData.fgColorName);

                    typeface = new Typeface(new FontFamily(tData.fontFamilyName), fontStyle, fontWeight, fontStretch);

                    brush = new SolidColorBrush(fgColor);

                    split_array = strText.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                    if (split_array.Length > 1)
                    {
                        total_h = 0;
                        temp_w = 0;
                        total_w = 0;
                        for (int i = 0; i < split_array.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(split_array[i]))
                            {
                                formattedText = new FormattedText(split_array[i], System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, fontSize, brush);
                                total_h += formattedText.Height + vLineSpace;
                                temp_w = formattedText.Width-formattedText.OverhangLeading- formattedText.OverhangTrailing;
                                if (temp_w > total_w)
                                {
                                    total_w = temp_w;
                                }
                            }
                        }
                        if (total_h > 0)
                        {
                            total_h -= vLineSpace;
                        }
                    }
                    else
                    {
                        formattedText = new FormattedText(strText, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, fontSize, brush);
                        total_h = formattedText.Height;
                    }

                    if (null != formattedText)
                    {
                        if (split_array.Length > 1)
                        {
                            temp_w = 0;
                            p2 = new Point(p.X, p.Y);
                            for (int i = 0; i < split_array.Length; i++)
                            {
                                if (!string.IsNullOrEmpty(split_array[i]))
                                {
                                    formattedText = new FormattedText(split_array[i], System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, fontSize, brush);
                                    temp_w = formattedText.Width - formattedText.OverhangLeading - formattedText.OverhangTrailing;
                                    p2.X = p.X + (total_w - temp_w)/2;
                                    cb.DrawText(formattedText, p2);
                                    p2.Y += formattedText.Height + vLineSpace;
                                }
                            }
                        }
                        else
                        {
                            cb.DrawText(formattedText, p);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                cb.Close();
            }

            RenderTargetBitmap b = new RenderTargetBitmap(srcBm.PixelWidth, srcBm.PixelHeight, 96, 96, PixelFormats.Pbgra32);  // default dpi is 96
            b.Render(v);

            return b;
        }


        /// <summary>
        /// Renders one text block onto a transparent bitmap whose size starts at targetWidth by
        /// targetHeight, can be trimmed to the text, and is bounded by the minimums. Returns null
        /// for null text data or a non-positive target size. No background image is drawn, unlike
        /// the bitmap overloads.
        /// </summary>
        public static RenderTargetBitmap RenderTextOntoFixSizedRectangle(double targetWidth, double targetHeight, 
            double minTargetWidth, double minTargetHeight, TextWithFormat textWithFormat, bool cutEmptyArea)
        {
            Point p;
            string strText;
            double fontSize;
            FontWeight fontWeight;
            FontStyle fontStyle;
            FontStretch fontStretch;
            Brush brush = null;
            Brush bgBrush = new SolidColorBrush(Colors.Transparent);
            Typeface typeface;
            FormattedText formattedText = null;

            string[] splitter = { "\n", "\\n", "\\r\\n" };
            string[] split_array = null;
            double vLineSpace = 0;
            Point p2;
            double temp_h = 0, temp_w;
            double total_w=0;

            if (null == textWithFormat)
            {
                return null;
            }
            if(targetWidth<=0 || targetHeight <= 0)
            {
                return null;
            }

            DrawingVisual v = new DrawingVisual();
            DrawingContext cb = v.RenderOpen();

            try
            {
                strText = textWithFormat.text;
                if (!string.IsNullOrEmpty(strText))
                {
                    p = textWithFormat.position;

                    fontSize = textWithFormat.emSize>1? textWithFormat.emSize : 12;

                    fontStyle = (FontStyle)new FontStyleConverter().ConvertFromString(textWithFormat.fontStyleName);
                    fontWeight = (FontWeight)new FontWeightConverter().ConvertFromString(textWithFormat.fontWeightName);
                    fontStretch = (FontStretch)new FontStretchConverter().ConvertFromString(textWithFormat.fontStretchName);
                    Color fgColor = textWithFormat.fgColorName==null? Colors.Black : (Color)ColorConverter.ConvertFromString(textWithFormat.fgColorName);

                    typeface = new Typeface(new FontFamily(textWithFormat.fontFamilyName), fontStyle, fontWeight, fontStretch);

                    brush = new SolidColorBrush(fgColor);

                    split_array = strText.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                    if (split_array.Length > 1)
                    {
                        temp_h = 0;
                        temp_w = 0;
                        total_w = 0;
                        for (int i = 0; i < split_array.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(split_array[i]))
                            {
                                formattedText = new FormattedText(split_array[i], System.Globalization.CultureInfo.CurrentUICulture, 
                                    FlowDirection.LeftToRight, typeface, fontSize, brush);
                                temp_h += formattedText.Height + vLineSpace;
                                temp_w = formattedText.Width - formattedText.OverhangLeading - formattedText.OverhangTrailing;
                                if (temp_w > total_w)
                                {
                                    total_w = temp_w;
                                }
                            }
                        }
                        if (temp_h > 0)
                        {
                            temp_h -= vLineSpace;
                        }
                    }
                    else
                    {
                        formattedText = new FormattedText(strText, System.Globalization.CultureInfo.CurrentUICulture, 
                            FlowDirection.LeftToRight, typeface, fontSize, brush);
                        temp_h = formattedText.Height;
                        // A single line uses its full Width, overhangs included, while several
                        // lines use the widest ink width.
                        total_w = formattedText.Width;
                    }

                    // cutEmptyArea removes the space around the text. A non-negative offset is
                    // subtracted from the size and the text moves to the edge; a negative offset
                    // sets the size to the part of the text that stays visible. Each side is then
                    // trimmed to the text size. Example: target 200x100, position (30,10), text
                    // 80x20: width becomes 170 and then 80, height 90 and then 20, and the text is
                    // drawn at (0,0).
                    if (cutEmptyArea)
                    {
                        if (p.X >= 0)
                        {
                            targetWidth -= p.X;
                            p.X = 0;
                        }
                        else
                        {
                            // Example: position.X of -10 with text 80 wide gives a width of 70;
                            // the text stays at -10, so its first 10 units are cut off.
                            targetWidth = p.X+total_w;
                        }
                        if (p.Y >= 0)
                        {
                            targetHeight -= p.Y;
                            p.Y = 0;
                        }
                        else
                        {
                            targetHeight = p.Y + temp_h;
                        }
                        if (total_w < targetWidth)
                        {
                            targetWidth = total_w;
                        }
                        if (temp_h < targetHeight)
                        {
                            targetHeight = temp_h;
                        }
                    }

                    // The minimums raise the size here, before the background is drawn, so the
                    // transparent rectangle covers at least the minimum area.
                    if(targetWidth<minTargetWidth)
                    {
                        targetWidth = minTargetWidth;
                    }
                    if(targetHeight<minTargetHeight)
                    {
                        targetHeight = minTargetHeight;
                    }
                    cb.DrawRectangle(bgBrush, null, new Rect(0, 0, targetWidth, targetHeight));  // very important, otherwise transparency will be lost

                    if (null != formattedText)
                    {
                        if (split_array.Length > 1)
                        {
                            temp_w = 0;
                            p2 = new Point(p.X, p.Y);
                            for (int i = 0; i < split_array.Length; i++)
                            {
                                if (!string.IsNullOrEmpty(split_array[i]))
                                {
                                    formattedText = new FormattedText(split_array[i], System.Globalization.CultureInfo.CurrentUICulture, 
                                        FlowDirection.LeftToRight, typeface, fontSize, brush);
                                    temp_w = formattedText.Width - formattedText.OverhangLeading - formattedText.OverhangTrailing;
                                    p2.X = p.X + (total_w - temp_w)/2;
                                    cb.DrawText(formattedText, p2);
                                    p2.Y += formattedText.Height + vLineSpace;
                                }
                            }
                        }
                        else
                        {
                            cb.DrawText(formattedText, p);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                cb.Close();
            }

            // After drawing, a positive minimum also caps the size. The size was already raised to
            // the minimum above, so a positive minimum becomes the exact final size once the text
            // block has completed; minimums of 0 keep the trimmed or target size.
            if (minTargetWidth > 0 && targetWidth > minTargetWidth)
            {
                targetWidth = minTargetWidth;
            }
            if (minTargetHeight > 0 && targetHeight > minTargetHeight)
            {
                targetHeight = minTargetHeight;
            }
            // Convert.ToInt32 rounds to the nearest integer, and halves go to the even value: 80.5
            // becomes 80 and 81.5 becomes 82.
            int iw = Convert.ToInt32(targetWidth);
            int ih = Convert.ToInt32(targetHeight);

            RenderTargetBitmap b = new RenderTargetBitmap(iw, ih, 96, 96, PixelFormats.Pbgra32);  // default dpi is 96
            b.Render(v);

            return b;
        }
        /// <summary>
        /// Renders text onto a transparent bitmap sized to the text itself. Lines of a multi-line
        /// text are stacked from the top, each centered within the widest line, and position is not
        /// used for them; a single line is drawn at position. Null input returns null.
        /// </summary>
        public static RenderTargetBitmap RenderTextOntoSelfSizedBitmap(TextWithFormat textWithFormat)
        {
            Point p;
            string strText;
            Color bgColor = Colors.Transparent;
            double fontSize;
            FontWeight fontWeight;
            FontStyle fontStyle;
            FontStretch fontStretch;
            Brush brush = null;
            Brush bgBrush = null;
            Typeface typeface;
            FormattedText formattedText = null;

            string[] splitter = { "\n", "\\n", "\\r\\n" };
            string[] split_array = null;
            double vLineSpace = 0;
            double temp_w;
            double total_w=0, total_h=0;

            if (null == textWithFormat)
            {
                return null;
            }

            {
                DrawingVisual v = new DrawingVisual();
                DrawingContext cb = v.RenderOpen();

                total_w = 0;
                total_h = 0;
                int iw, ih;
                try
                {
                    strText = textWithFormat.text;
                    if (!string.IsNullOrEmpty(strText))
                    {
                        split_array = strText.Split(splitter, StringSplitOptions.RemoveEmptyEntries);

                        p = textWithFormat.position;

                        fontSize = textWithFormat.emSize>1? textWithFormat.emSize : 12;

                        fontStyle = (FontStyle)new FontStyleConverter().ConvertFromString(textWithFormat.fontStyleName);
                        fontWeight = (FontWeight)new FontWeightConverter().ConvertFromString(textWithFormat.fontWeightName);
                        fontStretch = (FontStretch)new FontStretchConverter().ConvertFromString(textWithFormat.fontStretchName);
                        Color fgColor = textWithFormat.fgColorName==null ? Colors.Black : (Color)ColorConverter.ConvertFromString(textWithFormat.fgColorName);

                        if (!string.IsNullOrEmpty(textWithFormat.bgColorName))
                        {
                            bgColor = textWithFormat.bgColorName==null ? Colors.Black : (Color)ColorConverter.ConvertFromString(textWithFormat.bgColorName);
                        }
                        typeface = new Typeface(new FontFamily(textWithFormat.fontFamilyName), fontStyle, fontWeight, fontStretch);

                        brush = new SolidColorBrush(fgColor);

                        if (split_array.Length > 1)
                        {
                            total_h = 0;
                            total_w = 0;
                            for (int i = 0; i < split_array.Length; i++)
                            {
                                if (!string.IsNullOrEmpty(split_array[i]))
                                {
                                    formattedText = new FormattedText(split_array[i], System.Globalization.CultureInfo.CurrentUICulture, 
                                        FlowDirection.LeftToRight, typeface, fontSize, brush);
                                    total_h += formattedText.Height + vLineSpace;
                                    temp_w = formattedText.Width - formattedText.OverhangLeading - formattedText.OverhangTrailing;
                                    if (temp_w > total_w)
                                    {
                                        total_w = temp_w;
                                    }
                                }
                            }
                            // The overhangs added back belong to the last line measured, so the
                            // bitmap is wider than the widest ink width by that amount.
                            total_w += formattedText.OverhangLeading+formattedText.OverhangTrailing;
                            if (total_h > 0)
                            {
                                total_h -= vLineSpace;
                            }
                        }
                        else
                        {
                            formattedText = new FormattedText(strText, System.Globalization.CultureInfo.CurrentUICulture, 
                                FlowDirection.LeftToRight, typeface, fontSize, brush);
                            total_w = formattedText.Width;
                            total_h = formattedText.Height;
                        }

                        cb.DrawRectangle(bgBrush, null, new Rect(0, 0, total_w, total_h));  // transparency must be included. 

                        if (null != formattedText)
                        {
                            if (split_array.Length > 1)
                            {
                                // total_h is reused as the y offset of the next line, starting
                                // from 0.
                                total_h = 0;
                                temp_w = 0;
                                for (int i = 0; i < split_array.Length; i++)
                                {
                                    if (!string.IsNullOrEmpty(split_array[i]))
                                    {
                                        formattedText = new FormattedText(split_array[i], System.Globalization.CultureInfo.CurrentUICulture, 
                                            FlowDirection.LeftToRight, typeface, fontSize, brush);
                                        temp_w = formattedText.Width - formattedText.OverhangLeading - formattedText.OverhangTrailing;
                                        p.X = (total_w - temp_w)/2;
                                        p.Y = total_h;
                                        total_h += formattedText.Height + vLineSpace;
                                        cb.DrawText(formattedText, p);
                                    }
                                }
                            }
                            else
                            {
                                cb.DrawText(formattedText, p);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                }
                finally
                {
                    cb.Close();
                }

                // An empty text leaves both totals at 0, so each side is kept at least 1 pixel here.
                iw = Math.Max(1, Convert.ToInt32(total_w));
                ih = Math.Max(1, Convert.ToInt32(total_h));

                RenderTargetBitmap b = new RenderTargetBitmap(iw, ih, 96, 96, PixelFormats.Pbgra32);  // default dpi is 96
                b.Render(v);

                return b;
            }
        }
        /// <summary>
        /// Renders one FormattedText, with no line splitting, onto a bitmap sized to the text plus
        /// an optional outline and a margin, filled with bg_brush and outlined with rect_pen. With
        /// Center or Right alignment, FormattedText places the text relative to its origin, so the
        /// origin is set at the middle or the right end of the text width. dpiX and dpiY go to the
        /// render target.
        /// </summary>
        public static RenderTargetBitmap RenderTextOntoSelfSizedBitmap(string text, 
            double dpiX, double dpiY,
            string fontFamilyName, double em_size, System.Windows.TextAlignment text_align,
            Brush bg_brush,
            System.Windows.Media.Pen rect_pen,
            Brush text_brush
            , Thickness margin)
        {
            // Only the family name is given, so style, weight and stretch keep their normal
            // defaults.
            Typeface typeface = new Typeface(fontFamilyName);
            FormattedText formattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight, typeface, em_size, text_brush);
            formattedText.TextAlignment = text_align;
            double bitmap_width = formattedText.Width - formattedText.OverhangLeading;
            double bitmap_height = formattedText.Height;
            Point start_point = new Point(0, 0);        // relative position in image

            if (text_align == TextAlignment.Center)
            {
                start_point.X = bitmap_width / 2;
            }
            else if (text_align == TextAlignment.Right)
            {
                start_point.X = bitmap_width;
            }

            // A pen stroke is centered on the rectangle edge, so half of it lies outside. The size
            // grows by one full thickness and the text shifts by half; for example, a thickness of
            // 2 adds 2 to width and height and moves the text by 1.
            if (rect_pen != null)
            {
                bitmap_width += rect_pen.Thickness;
                bitmap_height += rect_pen.Thickness;
                start_point.X += rect_pen.Thickness / 2;
                start_point.Y += rect_pen.Thickness / 2;
            }
            // The outline runs along the bitmap edge, so the margins lie between the outline and
            // the text.
            bitmap_width += margin.Left + margin.Right;
            bitmap_height += margin.Top + margin.Bottom;
            start_point.X += margin.Left;
                start_point.Y += margin.Top;

            // Adding 1 before truncating keeps the last partial pixel: 120.3 gives 121, and an
            // exact 120.0 also gives 121.
            int img_width = (int)(bitmap_width+1);
            int img_height = (int)(bitmap_height+1);

            DrawingVisual v = new DrawingVisual();
            DrawingContext cb = v.RenderOpen();
            // The rectangle covers the whole bitmap, so the background lies behind the text; a
            // null bg_brush or rect_pen leaves out the fill or the outline.
            cb.DrawRectangle(bg_brush, rect_pen, new Rect(0, 0, img_width, img_height));
            cb.DrawText(formattedText, start_point);
            // The context must be closed before Render, or the visual would have no content.
            cb.Close();

            RenderTargetBitmap b = new RenderTargetBitmap(img_width, img_height, dpiX, dpiY, PixelFormats.Pbgra32);
            b.Render(v);

            return b;
        }

        /// <summary>
        /// Writes a solid-color PNG of width by height into exportPath under targetFileName and
        /// returns the final path, with ".png" appended when missing. Empty names or paths and
        /// non-positive sizes throw before anything is created.
        /// </summary>
        internal static string CreateColorBasedBkImage(string targetFileName, string exportPath, 
            int width, int height, Color color, PixelFormat userPixelFormat)
        {
            if (string.IsNullOrEmpty(targetFileName) || string.IsNullOrEmpty(exportPath))
            {
                throw new ArgumentNullException();
            }
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentOutOfRangeException("Illegal target image size.");
            }
            string strSavedFilePath = Path.Combine(exportPath, targetFileName);
            try
            {
                // SavePng(BitmapSource, string) writes the image in its existing pixel format, so
                // userPixelFormat reaches only BitmapSourceFromBrush.
                strSavedFilePath = SavePng(BitmapSourceFromBrush(new SolidColorBrush(color),
                    width, height, userPixelFormat),
                    strSavedFilePath);
            }
            catch (Exception ex)
            {
                // Any failure from rendering or saving is rethrown unchanged to the caller.
                throw;
            }

            return strSavedFilePath;
        }
    }
}
