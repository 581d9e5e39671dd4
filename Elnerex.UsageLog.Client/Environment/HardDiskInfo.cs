using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// The hard disk the application is installed on.
    /// </summary>
    [ComVisible(true)]
    [Guid("75813C73-D192-40B3-A75F-D8ED1C68168E")]
    public class HardDiskInfo
    {
        public long TotalMegabytes { get; set; }
        public long FreeMegabytes { get; set; }
    }
}
