/*
 * Two button handlers let the user edit the selected text item's font and foreground colour
 * through modal dialogs. Each handler walks up to the enclosing TouchStaticItemView, takes its
 * view model's SelectedItemVm, and quits if either is missing. The dialog is owned by the ancestor
 * window. Values are written back to the model item only when the dialog returns true.
 */
using System.Windows;
using System.Windows.Controls;
using TouchDesigner.CustomControls;
using TouchDesigner.CustomControls.FontChooser;
using TouchDesigner.Helper;
using TouchDesigner.Models;
using TouchDesigner.ViewModels;

namespace TouchDesigner.Views
{
    /// <summary>
    /// Interaction logic for TextItemView.xaml
    /// </summary>
    public partial class TextItemView : UserControl
    {
        #region ctor
        public TextItemView()
        {
            InitializeComponent();
        }
        #endregion    

        #region UI Triggers
        private void TextFont_Button_Click(object sender, RoutedEventArgs e)
        {
            TouchStaticItemViewModel stvm = null;
            TouchStaticItemView tsiv = MyLogicalTreeHelper.FindAncestor<TouchStaticItemView>(this);
            if (tsiv != null)
            {
                stvm = tsiv.DataContext as TouchStaticItemViewModel;
            }

            if (stvm == null || stvm.SelectedItemVm == null)
                return;

            // Only text items carry font properties, so any other kind of selected item ends the
            // handler here.
            TouchPageTextItem tpti = stvm.SelectedItemVm.ModelItem as TouchPageTextItem;

            if (tpti == null)
                return;

            FontChooser fc = new FontChooser();
            fc.Owner = MyLogicalTreeHelper.FindAncestor<Window>(tsiv);

            string fontName = tpti.FontFamilyName;
            // A stored size of zero or less opens the chooser at 24 instead; for example, FontSize
            // 0 shows 24 and FontSize 12 shows 12.
            double fontSize = tpti.FontSize <= 0 ? 24 : tpti.FontSize;
            fc.SelectedFontFamilyName = fontName;
            fc.SelectedFontSize = fontSize;
            fc.SelectedFontStyleName = tpti.FontStyleName;
            fc.SelectedFontWeightName = tpti.FontWeightName;
            fc.SelectedFontStretchName = tpti.FontStretchName;

            bool fontChosen = fc.ShowDialog().Value;
            // Cancelling the dialog leaves every font property on the item unchanged.
            if (fontChosen)
            {
                // The family is replaced only when the chooser resolved one, and the size only
                // when it is at least 1, so a chosen 0.5 keeps the old size. Style, weight and
                // stretch are copied back unconditionally.
                if (fc.SelectedFontFamily != null)
                {
                    tpti.FontFamilyName = fc.SelectedFontFamilyName;
                }
                if (fc.SelectedFontSize >= 1)
                {
                    tpti.FontSize = fc.SelectedFontSize;
                }
                {
                    tpti.FontStyleName = fc.SelectedFontStyleName;                    
                }
                {
                    tpti.FontWeightName = fc.SelectedFontWeightName;
                }
                {
                    tpti.FontStretchName = fc.SelectedFontStretchName;
                }
            }
        }
        #endregion

        private void Color_Button_Click(object sender, RoutedEventArgs e)
        {
            TouchStaticItemViewModel stvm = null;
            TouchStaticItemView tsiv = MyLogicalTreeHelper.FindAncestor<TouchStaticItemView>(this);
            if (tsiv != null)
            {
                stvm = tsiv.DataContext as TouchStaticItemViewModel;
            }

            // Items whose foreground colour name is null or empty never open the picker.
            if (stvm == null || stvm.SelectedItemVm == null || string.IsNullOrEmpty(stvm.SelectedItemVm.ModelItem.FgColorName))
                return;

            ColorPickerDialog cpd = new ColorPickerDialog();
            cpd.StartingColorName = stvm.SelectedItemVm.ModelItem.FgColorName;
            cpd.Owner = MyLogicalTreeHelper.FindAncestor<Window>(tsiv);
            //Can be null
            bool? dialogResult = cpd.ShowDialog();
            // A null or false result keeps the existing colour.
            if (dialogResult != null && dialogResult.Value)
                //Get the selected color and assign it to the one that was selected
                stvm.SelectedItemVm.ModelItem.FgColorName = cpd.SelectedColorName;
        }
    }
}
