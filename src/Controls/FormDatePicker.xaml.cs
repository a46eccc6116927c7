/*
 * Wraps a WPF DatePicker with a label and an error label, passing the date in and out as text.
 * Reads produce the current culture's short date form, and writes parse text with the current
 * culture, so a value read back and written again round-trips on the same machine. Text changes
 * run the configured script once bLoading is "N". The enabled and error properties follow the same
 * pattern as the other form controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace zenvaRex.Controls
{
    /// <summary>
    /// Interaction logic for FormDatePicker.xaml
    /// </summary>
    public partial class FormDatePicker : UserControl
    {
        private string CompName;

        private bool XEnabled;

        /// <summary>
        /// Holds "Y" while the form is being filled in. OnTextChanged runs the script only when
        /// this is exactly "N".
        /// </summary>
        public string bLoading = "Y";

        private string OnChangeScriptFile;
        private string OnChangeScriptFunction;

        public FormDatePicker()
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
                // Any value other than exactly "Y" disables the date entry.
                if (value == "Y")
                    XEnabled = true;
                else
                    XEnabled = false;

                datePickerEntryI.IsEnabled = XEnabled;

                if (XEnabled)
                {
                    datePickerLabelI.Foreground = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("Black"));
                    datePickerErrorI.Foreground = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#ff0000"));
                }
                else
                {
                    datePickerLabelI.Foreground = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#cbcbcb"));
                    datePickerErrorI.Foreground = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#fdabab"));
                }
            }
        }

        public string xLabel
        {
            get
            {
                return datePickerLabelI.Content.ToString();
            }
            set
            {
                datePickerLabelI.Content = value;
            }
        }

        public string xText
        {
            get
            {
                // An unselected date reads as an empty string. Otherwise the time part is dropped
                // and the date is formatted with the current culture's short pattern.
                string sDate = "";
                if (datePickerEntryI.SelectedDate != null)
                {
                    sDate = ((DateTime)datePickerEntryI.SelectedDate).ToShortDateString();
                }
                return sDate;
            }
            set
            {
                // Both null and empty text clear the selection rather than being parsed.
                if (string.IsNullOrEmpty(value))
                {
                    datePickerEntryI.SelectedDate = null;
                    return;
                }
                // DateTime.Parse uses the current culture and throws FormatException for text it
                // cannot read, so the caller must pass a parsable date.
                datePickerEntryI.SelectedDate = System.DateTime.Parse(value);
            }
        }

        public string xError
        {
            get
            {
                return datePickerErrorI.Content.ToString();
            }
            set
            {
                datePickerErrorI.Content = value;
                // Only the empty string hides the error row. Any other value, including null,
                // gives it 23 units.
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

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The script runs only after loading has finished and a script file is named.
            if (bLoading == "N" && onChangeScriptFile != "" && onChangeScriptFile != null)
            {
                TvpModelMaster.Instance.vpScriptEngine.RunFunction_None(OnChangeScriptFile, OnChangeScriptFunction);
            }
        }

        /// <summary>
        /// The body is empty, so the layout stays as the XAML defines it at every width.
        /// </summary>
        private void AmendLayout(object sender, EventArgs e)
        {
        }
    }
}
