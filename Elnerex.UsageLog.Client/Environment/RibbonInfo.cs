/*
 * Holds one ribbon's WindowState; SetState and the State setter write the same property, so
 * whichever a caller uses, the last call wins.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// The state of a ribbon.
    /// </summary>
    [ComVisible(true)]
    [Guid("6B7E2C4D-1A93-4F58-B0D2-3C8E5F7A9B14")]
    [ClassInterface(ClassInterfaceType.None)]
    public class RibbonInfo : IRibbonInfo
    {
        public void SetState(WindowState state)
        {
            State = state;
        }

        public WindowState State { get; set; }
    }
}
