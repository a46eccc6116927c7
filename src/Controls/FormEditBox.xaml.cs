using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace zenvaRex.Controls
{
    /// <summary>
    /// Interaction logic for FormEditBox.xaml
    /// </summary>
    public partial class FormEditBox : UserControl
    {
        private string CompName;
        private bool XEnabled = false;
        /// <summary>
        /// Starts as "Y" so text set while the form loads does not run the change script; the
        /// caller must set it to "N" once loading is done.
        /// </summary>
        public string bLoading = "Y";
        private string OnChangeScriptFile;
        private string OnChangeScriptFunction;

        public FormEditBox()
        {
            InitializeComponent();
        }

        public string xCompName { get { return CompName; } set { CompName = value; } }
        public string xEnabled
        {
            get { if (XEnabled == true) { return "Y"; } else { return "N"; } }
            set
            {
                // Only the exact string "Y" enables the box; "y", null or any other value disables
                // it.
                if (value == "Y") { XEnabled = true; } else { XEnabled = false; }
                editBoxEntryI.IsEnabled = XEnabled;
                if (XEnabled == true)
                {
                    editBoxLabelI.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("Black"));
                    editBoxErrorI.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#ff0000"));
                }
                else
                {
                    // Disabled colours are paler versions of the enabled ones, so the label and
                    // error text stay readable but look inactive.
                    editBoxLabelI.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#cbcbcb"));
                    editBoxErrorI.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#fdabab"));
                }

            }
        }
        /// <summary>
        /// The cast expects Content to hold a string; any other content type set elsewhere would
        /// throw here.
        /// </summary>
        public string xLabel { get { return (string)editBoxLabelI.Content; } set { editBoxLabelI.Content = value; } }
        public string xText { get { return editBoxEntryI.Text; } set { editBoxEntryI.Text = value; } }
        public string xError
        {
            get { return (string)editBoxErrorI.Content; }
            set
            {
                editBoxErrorI.Content = value;
                // Only an exact empty string collapses the error row; null still opens it to 28.
                if (value == "") { ErrorRow.Height = new GridLength(0); } else { ErrorRow.Height = new GridLength(28); }
            }
        }


        public string onChangeScriptFile { get { return OnChangeScriptFile; } set { OnChangeScriptFile = value; } }
        public string onChangeScriptFunction { get { return OnChangeScriptFunction; } set { OnChangeScriptFunction = value; } }
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the exact value "N" lets the script run. A null or empty script file skips the
            // call, but the function name is passed on unchecked.
            if (this.bLoading == "N" && this.onChangeScriptFile != "" && this.onChangeScriptFile != null)
            {
                TvpModelMaster.Instance.vpScriptEngine.RunFunction_None(this.OnChangeScriptFile, this.OnChangeScriptFunction);
            }
        }

        private void AmendLayout(object sender, EventArgs e)
        {
            // If Width was never set, it is NaN, the comparison is false and the wide layout is
            // used.
            if(MainGrid.Width < 400)
            {
                //Give the second row room for the entry box
                MainGrid.RowDefinitions[1].Height = new GridLength(40);

                //Make the Label Left justified in column 2 and move the editbox to row 1
                editBoxLabelI.HorizontalAlignment = HorizontalAlignment.Left;
                // The label and entry box move between rows and columns together; the else branch
                // puts both back, so the two branches must stay in step.
                Grid.SetRow(editBoxEntryI, 1);
                Grid.SetColumn(editBoxLabelI,2);

                //Collapse the second column
                MainGrid.ColumnDefinitions[1].Width = new GridLength(0);

                //Adjust padding so the first letter is close to the left margin of the Grid
                editBoxEntryI.Margin = new System.Windows.Thickness(2, 0, 0, 0);
            }
            else
            {
                //Collapse the second row
                MainGrid.RowDefinitions[1].Height = new GridLength(0);

                //Make the Label Right justified in column 1 and the editbox in Row 0
                editBoxLabelI.HorizontalAlignment = HorizontalAlignment.Right;
                Grid.SetColumn(editBoxLabelI, 1);
                Grid.SetRow(editBoxEntryI, 0);

                //Allocate a star length to the second column so it occupies the whole row
                MainGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);

                //Give the editbox more padding on the left
                editBoxEntryI.Margin = new System.Windows.Thickness(6, 0, 0, 0);
            }

        }
    }
}
