/*
 * Records the application's version and language as free text, plus its colour scheme, with no
 * parsing or checks applied here.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// The application itself.
    /// </summary>
    [ComVisible(true)]
    [Guid("09F2F669-4A99-48C2-AD83-7F5F1FCAAEB3")]
    public class MindManagerInfo
    {
        public string Version { get; set; }
        public string Language { get; set; }
        public MmColorScheme ColorScheme { get; set; }
    }
}
