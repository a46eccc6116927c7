using System.Collections.Generic;
using System.Windows;

namespace zenvaRex
{
    /// <summary>
    /// One of the system's screens, with its working area in device independent units.
    /// </summary>
    public class Monitor
    {
        public Rect WorkingArea { get; private set; }
        public bool IsPrimary { get; private set; }

        public static IEnumerable<Monitor> AllMonitors
        {
            get
            {
                // Screen gives device pixels; the window's Top/Left/Width/Height are device
                // independent units. The program is system DPI aware, so one scale serves every
                // screen: the primary screen's size in both units.
                System.Drawing.Rectangle primary = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
                double sx = primary.Width > 0 ? SystemParameters.PrimaryScreenWidth / primary.Width : 1;
                double sy = primary.Height > 0 ? SystemParameters.PrimaryScreenHeight / primary.Height : 1;
                foreach (System.Windows.Forms.Screen theScreen in System.Windows.Forms.Screen.AllScreens)
                {
                    var area = theScreen.WorkingArea;
                    yield return new Monitor
                    {
                        WorkingArea = new Rect(area.Left * sx, area.Top * sy, area.Width * sx, area.Height * sy),
                        IsPrimary = theScreen.Primary
                    };
                }
            }
        }
    }
}
