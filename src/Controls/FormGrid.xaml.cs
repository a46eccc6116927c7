using System.Windows.Controls;

namespace zenvaRex.Controls
{
    /// <summary>
    /// Interaction logic for FormGrid.xaml: the grid a script adds to its panel.
    /// </summary>
    public partial class FormGrid : UserControl
    {
        private string CompName;

        public FormGrid()
        {
            InitializeComponent();
        }

        public string xCompName { get { return CompName; } set { CompName = value; } }
    }
}
