// Stand-in for XamlRadialProgressBar (a round progress bar control), which NuGet here does not
// serve. This is not that library: it is a plain WPF ProgressBar, so Minimum, Maximum and Value
// come from RangeBase and it is drawn as an ordinary bar.
namespace XamlRadialProgressBar
{
    /// <summary>Progress control; Minimum, Maximum and Value are RangeBase's.</summary>
    public class RadialProgressBar : System.Windows.Controls.ProgressBar
    {
    }
}
