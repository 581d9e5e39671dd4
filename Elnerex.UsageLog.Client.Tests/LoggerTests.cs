/*
 * Integration tests of Logger against a log server that LogServerSetUp starts once for all
 * fixtures. Before each test, the settings are rewritten to point at a new log folder under the
 * server's root. LogOneSession runs one Start–log–ShutDown session and expects exactly one file
 * afterwards. The tests check the finished file's name and its one-line XML entries, the effect of
 * the allowed setting and which environment parts are written. They also check that the service
 * uploads and deletes the log, retries while the server is unreachable, and stops retrying once
 * disposed.
 */
using System;
using System.IO;
using System.Threading;
using NUnit.Framework;
using Elnerex.UsageLog.Common;
using Elnerex.UsageLog.Client.Environment;
using Elnerex.UsageLog.Sender.Tests;

namespace Elnerex.UsageLog.Client.Tests
{
    [TestFixture]
    public class LoggerTests
    {
        private string _logFolder;

        [OneTimeSetUp]
        public void StartServer()
        {
            // A null Root means no other fixture has started the server yet, so it is started only
            // once.
            if (LogServerSetUp.Root == null)
            {
                new LogServerSetUp().StartServer();
            }
        }

        [SetUp]
        public void UseNewLogFolder()
        {
            // A new GUID folder per test keeps files from earlier tests out of the count that
            // LogOneSession checks.
            _logFolder = Path.Combine(LogServerSetUp.Root, Guid.NewGuid().ToString());
            LogServerSetUp.WriteSettings(LogServerSetUp.ServerUri, _logFolder, "true", 1048576);
        }

        private string LogOneSession(Action<ILogger> log)
        {
            ILogger logger = new Logger();
            logger.Start();
            log(logger);
            logger.ShutDown();
            // The folder is read back from the settings, so the check looks where Logger actually
            // wrote.
            string[] files = Directory.GetFiles(SettingsManager.GetSettings().GetLogFolderPath());
            Assert.AreEqual(1, files.Length);
            return files[0];
        }

        [Test]
        public void ASessionsEntriesLandInOneFinishedFile()
        {
            string file = LogOneSession(logger =>
            {
                logger.LogCommandEvent("42", "Export & <send>", "src", "Ribbon button", CommandContextUI.Ribbon, "tab", "http://tab", true);
                logger.LogEvent(EventType.CommandCancelled, new CommandInfo { CommandID = "43", ContextUI = CommandContextUI.ContextMenu });
            });

            string name = Path.GetFileName(file);
            // A finished file's name is longer than 40 characters and begins with a 36-character
            // GUID.
            Assert.Greater(name.Length, 40);
            Guid guid;
            Assert.IsTrue(Guid.TryParse(name.Substring(0, 36), out guid));
            string[] entries = File.ReadAllLines(file);
            // Each entry takes one line, with XML escaping: "&" becomes "&amp;" and "<send>"
            // becomes "&lt;send&gt;".
            Assert.AreEqual(2, entries.Length);
            StringAssert.StartsWith("<LogEntry><TimeStamp>", entries[0]);
            StringAssert.Contains("<CommandID>42</CommandID><CommandName>Export &amp; &lt;send&gt;</CommandName><SourceID>src</SourceID>" +
                "<SourceDesc>Ribbon button</SourceDesc><ContextUI>Ribbon</ContextUI><RibbonTabID>tab</RibbonTabID>" +
                "<RibbonTabURI>http://tab</RibbonTabURI><KeyBoardUsed>True</KeyBoardUsed></LogEntry>", entries[0]);
            StringAssert.Contains("<EventType>CommandCancelled</EventType><CommandID>43</CommandID>", entries[1]);
            StringAssert.Contains("<ContextUI>ContextMenu</ContextUI>", entries[1]);
        }

        [Test]
        public void NothingIsWrittenWhenLoggingIsNotAllowed()
        {
            // With the third setting "false", the session runs as usual but must leave the folder
            // empty.
            LogServerSetUp.WriteSettings(LogServerSetUp.ServerUri, _logFolder, "false", 1048576);
            ILogger logger = new Logger();
            logger.Start();
            logger.LogCommandEvent("42", "Export", "src", "", CommandContextUI.Ribbon, "", "", false);
            logger.ShutDown();

            Assert.IsEmpty(Directory.GetFiles(_logFolder));
        }

        [Test]
        public void LogEnvironmentWritesThePartsThatAreSet()
        {
            string file = LogOneSession(logger => logger.LogEnvironment(new EnvironmentInfo
            {
                MindManager = new MindManagerInfo { Version = "9.1", ColorScheme = MmColorScheme.Silver },
                WorkspaceManagerRibbon = new RibbonInfo { State = WindowState.Minimized },
                TaskPane = new TaskPaneInfo { ActivePane = "Library" },
                MindManagerQat = new QatInfo { Contents = new[] { "Save", "Print" } }
            }));

            string entry = File.ReadAllText(file);
            // A part that is set is written with all its fields, so the unset Language appears as
            // an empty element; Qat contents are joined with ';'.
            StringAssert.Contains("<MindManager><Version>9.1</Version><Language /><ColorScheme>Silver</ColorScheme></MindManager>", entry);
            StringAssert.Contains("<WorkspaceManagerRibbon><State>Minimized</State></WorkspaceManagerRibbon>", entry);
            StringAssert.Contains("<TaskPane><ActivePane>Library</ActivePane></TaskPane>", entry);
            StringAssert.Contains("<MindManagerQat><Contents>Save;Print</Contents></MindManagerQat>", entry);
            // Parts left null, such as OperatingSystem and MindManagerRibbon, are not written at
            // all.
            StringAssert.DoesNotContain("<OperatingSystem>", entry);
            StringAssert.DoesNotContain("<MindManagerRibbon>", entry);
        }

        [Test]
        public void TheLogServiceUploadsAndStopsWhenTold()
        {
            // LogEvent accepts null for the command info.
            string file = LogOneSession(logger => logger.LogEvent(EventType.CommandStarted, null));
            ILogger service = new Logger();
            service.StartLogService();
            // The server stores an upload as the log's name with a .zip extension, and the local
            // log is deleted once it has been accepted.
            string zip = Path.Combine(LogServerSetUp.Store, Path.GetFileNameWithoutExtension(file) + ".zip");
            // Up to 100 checks at 100 ms, about 10 seconds, for the upload to arrive.
            for (int i = 0; i < 100 && !File.Exists(zip); i++)
            {
                Thread.Sleep(100);
            }
            service.StopLogService();
            Assert.IsTrue(File.Exists(zip));
            Assert.IsFalse(File.Exists(file));

            // With the server gone, each failure is retried after the settings' interval until the service stops.
            LogServerSetUp.WriteSettings("http://127.0.0.1:" + LogServerSetUp.FreePort() + "/", _logFolder, "true", 1048576);
            LogOneSession(logger => logger.LogEvent(EventType.CommandStarted, null));
            // A short upload interval lets three failed attempts pile up within the polling window
            // of up to 100 checks at 50 ms.
            SettingsManager.GetSettings().SetUploadInterval(50);
            service.StartLogService();
            for (int i = 0; i < 100 && SettingsManager.GetSettings().GetFailedAttempts() < 3; i++)
            {
                Thread.Sleep(50);
            }
            // Dispose must stop the service: the failure count read now has to be the same 300 ms
            // later.
            service.Dispose();
            int failures = SettingsManager.GetSettings().GetFailedAttempts();
            Assert.GreaterOrEqual(failures, 3);
            Thread.Sleep(300);
            Assert.AreEqual(failures, SettingsManager.GetSettings().GetFailedAttempts());
        }
    }
}
