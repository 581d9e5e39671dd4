/*
 * Writes trace output to the console and logs one session: two command events, a completion event
 * and an environment entry. It then prints the newest finished log file and runs the log service
 * until that file is gone, for at most about 30 seconds. It returns 0 when the file was removed
 * and 1 when it is still there.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Elnerex.UsageLog.Client;
using Elnerex.UsageLog.Client.Environment;
using Elnerex.UsageLog.Common;

namespace Elnerex.UsageLog.Client.Example
{
    /// <summary>
    /// Uses the usage logger as another application would: one session, then the log service
    /// until the finished log has been uploaded (the Sender deletes it after the server's OK).
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            // The log folder is taken from the settings so the finished file can be found there
            // after shutdown.
            string logFolder = SettingsManager.GetSettings().GetLogFolderPath();
            ILogger logger = new Logger();

            logger.Start();
            logger.LogCommandEvent("1001", "Export to Elnerex Player", "ribbon.export", "Export tab", CommandContextUI.Ribbon,
                "mmRibbonTabExport", "http://www.elnerex.com/MindManager/Ribbon/2007/GeneralExportGroup", false);
            // The name contains "&" and "<send>" and the tab fields are empty, so the printed
            // entry shows how such values are written.
            logger.LogCommandEvent("1002", "Send as Player document", "menu.send", "Application menu & <send>", CommandContextUI.ApplicationMenu,
                "", "", true);
            logger.LogEvent(EventType.CommandCompleted, new CommandInfo { CommandID = "1001", CommandName = "Export to Elnerex Player" });
            logger.LogEnvironment(new EnvironmentInfo
            {
                OperatingSystem = new OperatingSystemInfo { Name = System.Environment.OSVersion.Platform.ToString(), Version = System.Environment.OSVersion.VersionString },
                MindManagerWindow = new WindowInfo { State = WindowState.Maximized, Width = 1280, Height = 1024 },
                MindManagerRibbon = new RibbonInfo { State = WindowState.Normal },
                MindManagerQat = new QatInfo { Contents = new[] { "Save", "Undo" } }
            });
            logger.ShutDown();

            // Finished logs are told apart by a name longer than 40 characters, and the newest by
            // write time is taken; Last throws if there is none.
            string finished = Directory.GetFiles(logFolder, "*.txt").Where(f => Path.GetFileName(f).Length > 40)
                .OrderBy(File.GetLastWriteTimeUtc).Last();
            Console.WriteLine("Finished log " + finished + ":");
            Console.WriteLine(File.ReadAllText(finished));

            logger.StartLogService();
            // Up to 300 checks at 100 ms, about 30 seconds, for the service to upload and delete
            // the file.
            for (int i = 0; i < 300 && File.Exists(finished); i++)
            {
                Thread.Sleep(100);
            }
            logger.StopLogService();
            logger.Dispose();
            Console.WriteLine(File.Exists(finished) ? "The log was not uploaded." : "The log was uploaded and removed from " + logFolder);
            // The exit code is read from the same check as the message, so 0 means the file no
            // longer exists.
            return File.Exists(finished) ? 1 : 0;
        }
    }
}
