/*
 * Holds the primary display's width, height and colour depth as plain integers, stored as given
 * with no checks.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// The primary display.
    /// </summary>
    [ComVisible(true)]
    [Guid("5DDC4342-00EC-4D79-BCE9-59E8F0986116")]
    public class VideoInfo
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int ColorDepth { get; set; }
    }
}
