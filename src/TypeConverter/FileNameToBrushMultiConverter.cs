/*
 * Builds a WPF brush from 2 to 5 bound values: file name, folder, optional Stretch mode, optional
 * fallback color string and optional crop rectangle. When both file name and folder are present it
 * loads the combined file into an ImageBrush, cropped if a non-empty rectangle was given. If
 * either is missing or loading fails, it returns a SolidColorBrush in the fallback color, which is
 * gray unless a color is given. Each optional value is used only when it is neither null nor
 * DependencyProperty.UnsetValue, and a value of the wrong type throws ArgumentException.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using TouchDesigner.Properties;

namespace TouchDesigner.TypeConverter
{
    internal class FileNameToBrushMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType,
                                     object parameter, System.Globalization.CultureInfo culture)
        {
            String fileName = null;
            String filePath = null;
            String fullName;
            Color fixedImageColor = Colors.Gray;
            BitmapImage bmpImage = null;
            ImageSource imgSource = null;
            Brush brush = null;
            Int32Rect rect = new Int32Rect();
            Stretch aspectMode = System.Windows.Media.Stretch.Uniform;

            // Fewer than 2 or more than 5 values throw InvalidOperationException; null or unset
            // entries within that range are allowed and fall back to defaults.
            if (values == null || values.Length < 2 || values.Length > 5)
            {
                throw new InvalidOperationException("There are at least file name and path as binding parameter expected");
            }

            if (values[0] != null && !values[0].Equals(DependencyProperty.UnsetValue))
            {
                if (!(values[0] is string))
                    throw new ArgumentException("Unsupported type [" + values[0].GetType().Name + "], FileNameToBrushMultiConverter.Convert()");
            }

            if (values[0] != null && !values[0].Equals(DependencyProperty.UnsetValue))
            {
                fileName = values[0] as String;
            }

            if (values[1] != null && !values[1].Equals(DependencyProperty.UnsetValue))
            {
                if (!(values[1] is string))
                        throw new ArgumentException("Unsupported type [" + values[1].GetType().Name + "], FileNameToBrushMultiConverter.Convert()");
            }
            if (values[1] != null && !values[1].Equals(DependencyProperty.UnsetValue))
            {
                filePath = values[1] as String;
            }

            if (values.Length >= 3)
            {
                if (values[2] != null && !values[2].Equals(DependencyProperty.UnsetValue))
                {
                    if (!(values[2] is Stretch))
                        throw new ArgumentException("Unsupported type [" + values[2].GetType().Name + "], FileNameToBrushMultiConverter.Convert()");
                }

                if (values[2] != null && !values[2].Equals(DependencyProperty.UnsetValue))
                {
                    aspectMode = (Stretch)values[2];
                }
            }
            if (values.Length >= 4)
            {
                if (values[3] != null && !values[3].Equals(DependencyProperty.UnsetValue))
                {
                    if (!(values[3] is System.String))
                        throw new ArgumentException("Unsupported type [" + values[3].GetType().Name + "], FileNameToBrushMultiConverter.Convert()");
                }

                if (values[3] != null && !values[3].Equals(DependencyProperty.UnsetValue))
                {
                    // This conversion runs outside the try block below, so a color string that
                    // ColorConverter cannot parse throws out of Convert instead of falling back.
                    fixedImageColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString((string)values[3]);
                }
            }

            if (values.Length >= 5)
            {
                if (values[4] != null && !values[4].Equals(DependencyProperty.UnsetValue))
                {
                    if (!(values[4] is Int32Rect))
                        throw new ArgumentException("Unsupported type [" + values[4].GetType().Name + "], FileNameToBrushMultiConverter.Convert()");
                }

                if (values[4] != null && !values[4].Equals(DependencyProperty.UnsetValue))
                {
                    rect = (Int32Rect)values[4];
                }
            }

            if (!String.IsNullOrEmpty(fileName) && !String.IsNullOrEmpty(filePath))
            {
                // Path.Combine joins the folder and file name, for example "imgs" and "bg.png"
                // give "imgs\bg.png". A combined path that is not absolute makes the Uri
                // constructor throw, which the catch below turns into the solid-color fallback.
                fullName = Path.Combine(filePath, fileName);

                    bmpImage = null;
                    try
                    {
                        bmpImage = new BitmapImage();
                        bmpImage.BeginInit();
                        // IgnoreImageCache makes each conversion read the file again, so an edited
                        // image shows up. OnLoad reads the whole file during EndInit, so the file
                        // is not held open afterwards.
                        bmpImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                        bmpImage.CacheOption = BitmapCacheOption.OnLoad;
                        bmpImage.UriSource = new Uri(fullName);
                        bmpImage.EndInit();
                        // Freezing makes the bitmap immutable and usable across threads before it
                        // is wrapped in the brush.
                        bmpImage.Freeze();

                        imgSource = bmpImage;

                        // A default Int32Rect is empty, so cropping happens only when a fifth
                        // value with a non-empty area was bound.
                        if(!rect.IsEmpty)
                        {
                            CroppedBitmap cb = new CroppedBitmap(bmpImage, rect);
                            cb.Freeze();
                            imgSource = cb;
                        }

                        brush = new ImageBrush()
                        {
                            Stretch = aspectMode,
                            ImageSource = imgSource
                        };
                    }
                    catch (Exception e)
                    {
                        // Load errors are only written to the error console; brush stays null and
                        // the fallback below applies.
                        Console.Error.WriteLine("Can't open image file: " + e.Message);
                    }
                }

            if (brush == null)
            {
                brush = new System.Windows.Media.SolidColorBrush(fixedImageColor);
            }
            return brush;
        }

        /// <summary>
        /// Only one-way binding is supported; a two-way binding that reaches this method throws
        /// NotSupportedException.
        /// </summary>
        public object[] ConvertBack(object value,
                                           System.Type[] targetTypes,
                                           object parameter,
                                           System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
