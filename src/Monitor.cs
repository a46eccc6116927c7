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
                foreach (System.Windows.Forms.Screen theScreen in System.Windows.Forms.Screen.AllScreens)
                {
                    var area = theScreen.WorkingArea;
                    yield return new Monitor
                    {
                        WorkingArea = new Rect(area.Left, area.Top, area.Width, area.Height),
                        IsPrimary = theScreen.Primary
                    };
                }
            }
        }
    }
}
