/*
 * Holds a window's state and size; EnvironmentInfo uses it for both application windows, and width
 * and height are stored unchecked.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// An application window.
    /// </summary>
    [ComVisible(true)]
    [Guid("42C328CA-4ACD-42D3-A3F5-0C0B79A99496")]
    public class WindowInfo
    {
        public WindowState State { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
