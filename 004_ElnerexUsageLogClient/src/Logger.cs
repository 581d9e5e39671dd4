using Elnerex.UsageLog.Common;
using Elnerex.UsageLog.Client.Environment;
using System.Management;

namespace Elnerex.UsageLog.Client
{
    internal struct LogXmlTag
    {
        /// <summary>
        /// Each entry is wrapped in this pair of tags, so the begin and end tags must stay matched.
        /// </summary>
        internal const string LogEntryBeginTag = "<LogEntry>";
        internal const string LogEntryEndTag = "</LogEntry>";
    }

    /// <summary>
    /// Encapsulates the colors used in the applications UI.
    /// </summary>
    public enum MmColorScheme
    {
        Black, Blue, Silver, Unknown
    };

    public enum WindowState
    {
        /// <summary>
        /// Values start at 1, so a default zero value is not one of the named states.
        /// </summary>
        Normal = 1, Minimized, Maximized
    };
}
