/*
 * Holds total and available physical memory, both as megabyte counts in long values, for the
 * environment snapshot.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// The machine's physical memory.
    /// </summary>
    [ComVisible(true)]
    [Guid("9520FB59-0173-4873-9539-B97CD5FB06EE")]
    public class PhysicalMemoryInfo
    {
        public long TotalMegabytes { get; set; }
        public long AvailableMegabytes { get; set; }
    }
}
