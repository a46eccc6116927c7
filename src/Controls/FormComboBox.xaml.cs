/*
 * Wraps a WPF combo box with a label and an error label, exposing its choices, selection, text and
 * enabled state as simple properties. The choices setter copies the given array into a list and
 * binds it as the ItemsSource. xSelectedIndex converts between a 1-based index for callers and
 * WPF's 0-based index. Selection changes run the configured script only after bLoading becomes
 * "N". AmendLayout rearranges the grid for narrow widths and also adjusts the label margin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using System.Collections.Generic;

namespace zenvaRex.Controls
{
    /// <summary>
    /// Interaction logic for FormComboBox.xaml
    /// </summary>
    public partial class FormComboBox : UserControl
    {
        private string CompName;

        private bool XEnabled;

        /// <summary>
        /// Stays null until xChoices is assigned, so reading xChoices before then throws
        /// NullReferenceException.
        /// </summary>
        private List<string> ComboBoxSource;

        private string OnChangeScriptFile;
        private string OnChangeScriptFunction;

        /// <summary>
        /// Holds "Y" while the form is being filled in. OnChange runs the script only when this is
        /// exactly "N".
        /// </summary>
        public string bLoading = "Y";

        public FormComboBox()
        {
            InitializeComponent();
        }

        public string xCompName
        {
            get
            {
                return CompName;
            }
            set
            {
                CompName = value;
            }
        }

        public string xEnabled
        {
            get
            {
                if (XEnabled == true)
                    return "Y";
                else
                    return "N";
            }
            set
            {
                // Any value other than exactly "Y" disables the control.
                if (value == "Y")
                    XEnabled = true;
                else
                    XEnabled = false;

                comboBoxI.IsEnabled = XEnabled;

                if (XEnabled)
                {
                    comboBoxLabelI.Foreground = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("Black"));
                    comboBoxErrorI.Foreground = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#ff0000"));
                    // Unlike the other form controls, the selected text is recoloured as well. The
                    // font size is 12 in both branches.
                    comboBoxI.Foreground = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("Black"));
                    comboBoxI.FontSize = 12.0;
                }
                else
                {
                    comboBoxLabelI.Foreground = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#cbcbcb"));
                    comboBoxErrorI.Foreground = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#fdabab"));
                    comboBoxI.Foreground = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#cbcbcb"));
                    comboBoxI.FontSize = 12.0;
                }
            }
        }

        public string xLabel
        {
            get
            {
                return comboBoxLabelI.Content.ToString();
            }
            set
            {
                comboBoxLabelI.Content = value;
            }
        }

        public string[] xChoices
        {
            get
            {
                // Returns a new array, so changes a caller makes to it do not reach the bound
                // list.
                return ComboBoxSource.ToArray();
            }
            set
            {
                // The List constructor copies the array, so later edits to the caller's array are
                // not shown. A null array throws ArgumentNullException.
                ComboBoxSource = new List<string>(value);
                comboBoxI.ItemsSource = ComboBoxSource;
            }
        }

        public int xSelectedIndex
        {
            get
            {
                // When nothing is selected, WPF reports -1, which becomes 0. The first item reads
                // as 1.
                return comboBoxI.SelectedIndex + 1;
            }
            set
            {
                // A value of 1 selects the first item. A value of 0 maps to -1, which clears the
                // selection.
                comboBoxI.SelectedIndex = value - 1;
            }
        }

        public string xText
        {
            get
            {
                return comboBoxI.Text;
            }
            set
            {
                comboBoxI.Text = value;
            }
        }

        public string xError
        {
            get
            {
                return comboBoxErrorI.Content.ToString();
            }
            set
            {
                comboBoxErrorI.Content = value;
                // An empty error still leaves a 5-unit gap rather than collapsing fully. Any other
                // text opens the row to 28 units.
                if (value == "")
                {
                    ErrorRow.Height = new GridLength(5.0);
                }
                else
                {
                    ErrorRow.Height = new GridLength(28.0);
                }
            }
        }

        public string onChangeScriptFile
        {
            get
            {
                return OnChangeScriptFile;
            }
            set
            {
                OnChangeScriptFile = value;
            }
        }

        public string onChangeScriptFunction
        {
            get
            {
                return OnChangeScriptFunction;
            }
            set
            {
                OnChangeScriptFunction = value;
            }
        }

        private void OnChange(object sender, SelectionChangedEventArgs e)
        {
            // Runs on every selection change, including one caused by setting xSelectedIndex, but
            // only once bLoading is "N" and a script file is named.
            if (bLoading == "N" && onChangeScriptFile != "" && onChangeScriptFile != null)
            {
                TvpModelMaster.Instance.vpScriptEngine.RunFunction_None(OnChangeScriptFile, OnChangeScriptFunction);
            }
        }

        private void AmendLayout(object sender, EventArgs e)
        {
            // An unset Width is NaN, which fails this test, so the wide layout applies.
            if (MainGrid.Width < 400)
            {
                MainGrid.RowDefinitions[1].Height = new GridLength(40.0);
                // This sets HorizontalContentAlignment, which aligns the text inside the label
                // rather than the label within its cell.
                comboBoxLabelI.HorizontalContentAlignment = HorizontalAlignment.Left;
                Grid.SetRow(comboBoxI, 1);
                Grid.SetColumn(comboBoxLabelI, 2);
                MainGrid.ColumnDefinitions[1].Width = new GridLength(0);
                // A 12-unit left margin and 18-unit top margin line the label up beside the combo
                // box once the box drops into row 1.
                comboBoxLabelI.Margin = new Thickness(12.0, 18.0, 0.0, 0.0);

            }
            else
            {
                MainGrid.RowDefinitions[1].Height = new GridLength(0.0);
                comboBoxLabelI.HorizontalContentAlignment = HorizontalAlignment.Right;
                Grid.SetColumn(comboBoxLabelI, 1);
                Grid.SetRow(comboBoxI, 0);
                MainGrid.ColumnDefinitions[1].Width = new GridLength(1.0, GridUnitType.Star);
                // The wide layout keeps only a 14-unit top margin so the right-aligned label sits
                // level with the box.
                comboBoxLabelI.Margin = new Thickness(0.0, 14.0, 0.0, 0.0);
            }
        }
    }
}
