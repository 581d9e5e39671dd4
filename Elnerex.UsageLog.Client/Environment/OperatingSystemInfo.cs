using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// The operating system the application runs on.
    /// </summary>
    [ComVisible(true)]
    [Guid("F29174DC-B698-4CA8-BB01-947EEC83FECE")]
    public class OperatingSystemInfo
    {
        public string Name { get; set; }
        public string Version { get; set; }
    }
}
