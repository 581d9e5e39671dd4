using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// The pan and zoom window.
    /// </summary>
    [ComVisible(true)]
    [Guid("3ADEDDA2-184C-4A0F-91E8-F18062F691A6")]
    public class PanAndZoomInfo
    {
        public bool Visible { get; set; }
        public int ZoomPercent { get; set; }
    }
}
