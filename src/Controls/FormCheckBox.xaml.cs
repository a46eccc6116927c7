/*
 * Wraps a WPF check box, its label and an error label behind string properties that use "Y" and
 * "N" in place of booleans. Setting xEnabled recolours the label and error text, and setting
 * xError opens or collapses the error row. AmendLayout switches between a stacked and a
 * side-by-side grid arrangement based on the grid's width. When the checked state changes after
 * loading has finished, the configured script function runs through the shared script engine.
 * Callers must set bLoading to "N" once initial values are applied, because until then state
 * changes never run the script.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace zenvaRex.Controls
{
    /// <summary>
    /// Interaction logic for FormCheckBox.xaml
    /// </summary>
    public partial class FormCheckBox : UserControl
    {
        private string CompName;

        /// <summary>
        /// Starts as false, so xEnabled reads "N" until its setter runs, even though the check box
        /// itself has not been disabled yet.
        /// </summary>
        private bool XEnabled;

        private string OnChangeScriptFile;
        private string OnChangeScriptFunction;

        /// <summary>
        /// Holds "Y" while the form is being filled in. OnStateChanged runs the script only when
        /// this is exactly "N", so any other value also suppresses it.
        /// </summary>
        public string bLoading = "Y";

        public FormCheckBox()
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

        public string xLabel
        {
            get
            {
                // Label content must already be set, because calling ToString on null content
                // throws NullReferenceException.
                return checkBoxLabelI.Content.ToString();
            }
            set
            {
                checkBoxLabelI.Content = value;
            }
        }

        public string xState
        {
            get
            {
                // IsChecked is a nullable bool, so the indeterminate state (null) reads as "N",
                // the same as false.
                if (checkBoxI.IsChecked == true)
                    return "Y";
                else
                    return "N";
            }
            set
            {
                // Only the exact string "Y" checks the box. Lower-case "y", null or any other text
                // unchecks it.
                checkBoxI.IsChecked = (value == "Y");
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
                // Any value other than exactly "Y" disables the control, including null.
                if (value == "Y")
                    XEnabled = true;
                else
                    XEnabled = false;

                checkBoxI.IsEnabled = XEnabled;

                if (XEnabled)
                {
                    // When enabled, the label is black and the error text is pure red. When
                    // disabled, both switch to pale grey and pale red.
                    checkBoxLabelI.Foreground = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("Black"));
                    checkBoxErrorI.Foreground = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#ff0000"));
                }
                else
                {
                    checkBoxLabelI.Foreground = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#cbcbcb"));
                    checkBoxErrorI.Foreground = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#fdabab"));
                }
            }
        }

        public string xError
        {
            get
            {
                return checkBoxErrorI.Content.ToString();
            }
            set
            {
                checkBoxErrorI.Content = value;
                // Only the empty string collapses the row to zero height. Any other value gives it
                // 23 units, and null counts as other because it is not equal to "".
                if (value == "")
                {
                    ErrorRow.Height = new GridLength(0.0);
                }
                else
                {
                    ErrorRow.Height = new GridLength(23.0);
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

        private void AmendLayout(object sender, EventArgs e)
        {
            // Width is the explicit width. If it was never set it is NaN, and NaN < 400 is false,
            // so the wide branch runs.
            if (MainGrid.Width < 400)
            {
                // In the narrow case, a second row of 40 units opens and the check box drops into
                // it. The label moves to column 2, left-aligned, and column 1 collapses to zero
                // width.
                MainGrid.RowDefinitions[1].Height = new GridLength(40.0);
                checkBoxLabelI.HorizontalAlignment = HorizontalAlignment.Left;
                Grid.SetRow(checkBoxI, 1);
                Grid.SetColumn(checkBoxLabelI, 2);
                MainGrid.ColumnDefinitions[1].Width = new GridLength(0);
            }
            else
            {
                // In the wide case, everything goes back to one row with the label right-aligned
                // in a star-sized column 1 beside the box.
                MainGrid.RowDefinitions[1].Height = new GridLength(0.0);
                checkBoxLabelI.HorizontalAlignment = HorizontalAlignment.Right;
                Grid.SetColumn(checkBoxLabelI, 1);
                Grid.SetRow(checkBoxI, 0);
                MainGrid.ColumnDefinitions[1].Width = new GridLength(1.0, GridUnitType.Star);
            }
        }

        private void OnStateChanged(object sender, RoutedEventArgs e)
        {
            // The guard checks that loading has finished and that a script file is named. The
            // function name is not checked before the call.
            if (bLoading == "N" && onChangeScriptFile != "" && onChangeScriptFile != null)
            {
                TvpModelMaster.Instance.vpScriptEngine.RunFunction_None(OnChangeScriptFile, OnChangeScriptFunction);
            }
        }
    }
}
