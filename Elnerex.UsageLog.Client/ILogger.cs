/*
 * Declares the COM-callable logging surface: Start opens a session, the Log methods append entries
 * to it, and ShutDown closes it. The log service methods run uploads on their own, apart from
 * sessions.
 */
using System.Runtime.InteropServices;
using Elnerex.UsageLog.Common;
using Elnerex.UsageLog.Client.Environment;

namespace Elnerex.UsageLog.Client
{
    /// <summary>
    /// Exposed to other applications so they can log usage stats to us.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ILogger
    {
        void LogCommandEvent(string commandID, string commandName, string sourceID, string sourceDesc, CommandContextUI contextUI,
            string RibbonTabID, string RibbonTabURI, bool keyBoardUsed);

        void LogEnvironment(IEnvironmentInfo environmentInfo);

        void LogEvent(EventType eventType, CommandInfo commandInfo);

        void Start();

        void ShutDown();

        void Dispose();

        void StartLogService();

        void StopLogService();
    }
}
