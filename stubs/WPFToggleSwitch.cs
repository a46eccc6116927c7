// Stand-in for WPFToggleSwitch (an on/off switch control), which NuGet here does not serve. This
// is not that library: it is a plain ToggleButton (IsChecked, Checked, Unchecked), drawn as a
// WPF ToggleButton.
namespace WPFToggleSwitch
{
    /// <summary>On/off switch; the project uses it as a ToggleButton.</summary>
    public class ToggleSwitch : System.Windows.Controls.Primitives.ToggleButton
    {
    }
}
