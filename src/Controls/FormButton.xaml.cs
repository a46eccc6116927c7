/*
 * A button that a script places on a form. Its label is the inner button's Content, and a click
 * runs the configured function of the configured script file through TvpModelMaster's shared
 * script engine.
 */
using System.Windows;
using System.Windows.Controls;

namespace zenvaRex.Controls
{
    /// <summary>
    /// Interaction logic for FormButton.xaml
    /// </summary>
    public partial class FormButton : UserControl
    {
        private string CompName;
        private string OnClickScriptFile;
        private string OnClickScriptFunction;

        public FormButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The component name is only stored here; nothing in this control uses it.
        /// </summary>
        public string xCompName { get { return CompName; } set { CompName = value; } }
        public string xLabel { get { return (string)formButtonI.Content; } set { formButtonI.Content = value; } }

        public string onClickScriptFile { get { return OnClickScriptFile; } set { OnClickScriptFile = value; } }
        public string onClickScriptFunction { get { return OnClickScriptFunction; } set { OnClickScriptFunction = value; } }

        /// <summary>
        /// A null or empty script file skips the call, as the other Form controls do.
        /// </summary>
        private void OnClick(object sender, RoutedEventArgs e)
        {
            if (this.onClickScriptFile != "" && this.onClickScriptFile != null)
            {
                // Reads the backing fields, which hold the same values as the onClickScript
                // properties; only the file is checked, so the function name is passed on as it
                // is.
                TvpModelMaster.Instance.vpScriptEngine.RunFunction_None(this.OnClickScriptFile, this.OnClickScriptFunction);
            }
        }
    }
}
