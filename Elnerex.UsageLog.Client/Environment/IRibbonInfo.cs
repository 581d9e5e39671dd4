/*
 * COM interface carrying one WindowState, set through SetState or the property; the log writes the
 * enum by its name.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    [Guid("45799185-972D-41ab-97A4-77F88E7009BB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IRibbonInfo
    {
        void SetState(WindowState state);
        WindowState State { get; set; }
    }
}
