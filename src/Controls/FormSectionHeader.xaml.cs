/*
 * Displays a section title stored in a dependency property and copied into the sectionTitle label.
 * The control is its own DataContext, so XAML bindings resolve against its own properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace zenvaRex.Controls
{
    /// <summary>
    /// Interaction logic for FormSectionHeader.xaml
    /// </summary>
    public partial class FormSectionHeader : UserControl
    {
        private string CompName;

        /// <summary>
        /// Registered under the name "Label" rather than the wrapper's name, with an empty-string
        /// default.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register("Label",
        typeof(string),
        typeof(FormSectionHeader),
        new PropertyMetadata(""));

        public FormSectionHeader()
        {
            InitializeComponent();
            this.DataContext = this;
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

        public string xTitle
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
                // Only this setter pushes the text into the label. Writing through Value changes
                // the stored title without updating sectionTitle.
                sectionTitle.Content = value;
            }
        }

        public object Value
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
    }
}
