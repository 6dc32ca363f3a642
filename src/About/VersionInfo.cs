/*
 * Declares the settable data contract for about-dialog content and a license choice enum.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace TouchDesigner.About
{
    /// <summary>
    /// Implemented by objects passed to AboutDlg.ShowWindow, which become the window's data
    /// context.
    /// </summary>
    public interface IVersionable
    {
        BitmapImage Image { get; set; }
        string Copy { get; set; }
        string Product { get; set; }
        string Title { get; set; }
        string Copyright { get; set; }
        string Version { get; set; }
        string Description { get; set; }
        string Author { get; set; }
        string Owner { get; set; }
        string License { get; set; }
        int[] Years { get; set; }
        bool ShowYearsAsRange { get; set; }
        /// <summary>
        /// Each link pairs a string with its target Uri.
        /// </summary>
        IList<Tuple<string, Uri>> Links { get; set; }
    }

    public enum LicenseType
    {
        CustomOrNone,
        Mit
    }
}
