/*
 * COM interface holding a string list, set through SetContents or the property; the log writes a
 * string array joined with semicolons.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    [Guid("FDC268DE-793A-411a-B6EF-F09A51A8D961")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IQatInfo
    {
        void SetContents(string[] contents);
        string[] Contents { get; set; }
    }
}
