/*
 * Records usage as XML fragments appended to a per-session text file, and uploads finished files
 * through the Sender. Start picks a fresh GUID file name, and each Log method builds one LogEntry
 * line through WriteEntry. ShutDown renames the file; entries arriving before Start or after
 * ShutDown are dropped. A self-rearming timer runs SendLog independently of sessions. One lock
 * guards the file name and the timer, so writes and renames never interleave.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using Elnerex.UsageLog.Common;
using Elnerex.UsageLog.Client.Environment;
using System.Management;

namespace Elnerex.UsageLog.Client
{
    /// <summary>
    /// Wraps each entry as raw text outside the XmlWriter, so every line of the file is one
    /// complete LogEntry element while the writer itself only produces a fragment.
    /// </summary>
    internal struct LogXmlTag
    {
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
        Normal = 1, Minimized, Maximized
    };

    /// <summary>
    /// Writes the usage log: a session's entries go into "&lt;GUID&gt;.txt" in the settings' log folder,
    /// which the Sender skips while it is being written, and ShutDown gives it its finished name.
    /// The log service uploads the finished files.
    /// </summary>
    [ComVisible(true)]
    [Guid("9E4B7D21-3F6A-4C85-A1D0-5B2E8C7F3A96")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Logger : ILogger
    {
        /// <summary>
        /// Monitor locks are reentrant, which lets Start call ShutDown while already holding this
        /// lock.
        /// </summary>
        private readonly object _lock = new object();
        private string _logFileName;
        private Timer _logServiceTimer;

        public void Start()
        {
            lock (_lock)
            {
                // Finishes any previous session first, so a second Start renames the old file
                // instead of leaving it under its unfinished name.
                ShutDown();
                // The file is only created by the first appended entry, so a session that logs
                // nothing leaves no file.
                _logFileName = Path.Combine(SettingsManager.GetSettings().GetLogFolderPath(), Guid.NewGuid() + ".txt");
            }
        }

        public void LogCommandEvent(string commandID, string commandName, string sourceID, string sourceDesc, CommandContextUI contextUI,
            string RibbonTabID, string RibbonTabURI, bool keyBoardUsed)
        {
            WriteEntry(writer =>
            {
                writer.WriteElementString("EntryType", "Command");
                WriteValues(writer, new CommandInfo
                {
                    CommandID = commandID, CommandName = commandName, SourceID = sourceID, SourceDesc = sourceDesc,
                    ContextUI = contextUI, RibbonTabID = RibbonTabID, RibbonTabURI = RibbonTabURI, KeyBoardUsed = keyBoardUsed
                });
            });
        }

        public void LogEnvironment(IEnvironmentInfo environmentInfo)
        {
            WriteEntry(writer =>
            {
                writer.WriteElementString("EntryType", "Environment");
                // Walks the interface's properties rather than the object's own, so only members
                // declared on IEnvironmentInfo are logged; each value's public properties become
                // child elements.
                foreach (PropertyInfo part in typeof(IEnvironmentInfo).GetProperties())
                {
                    object value = part.GetValue(environmentInfo);
                    if (value != null)
                    {
                        writer.WriteStartElement(part.Name);
                        WriteValues(writer, value);
                        writer.WriteEndElement();
                    }
                }
            });
        }

        public void LogEvent(EventType eventType, CommandInfo commandInfo)
        {
            WriteEntry(writer =>
            {
                writer.WriteElementString("EntryType", "Event");
                writer.WriteElementString("EventType", eventType.ToString());
                if (commandInfo != null)
                {
                    WriteValues(writer, commandInfo);
                }
            });
        }

        /// <summary>
        /// Ends the session: its file gets the same GUID followed by the time, a name longer than
        /// 40 characters that the Sender picks up.
        /// </summary>
        public void ShutDown()
        {
            lock (_lock)
            {
                // The existence check covers sessions that never wrote an entry, which leave
                // nothing to rename.
                if (_logFileName != null && File.Exists(_logFileName))
                {
                    // The new name is the GUID, a dash and a 17-digit UTC timestamp to the
                    // millisecond, keeping the .txt extension.
                    File.Move(_logFileName, Path.Combine(Path.GetDirectoryName(_logFileName),
                        Path.GetFileNameWithoutExtension(_logFileName) + "-" + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + ".txt"));
                }
                _logFileName = null;
            }
        }

        public void Dispose()
        {
            ShutDown();
            StopLogService();
        }

        /// <summary>
        /// Sends a finished log at once, then again after each upload interval of the settings,
        /// which a failed upload can lengthen.
        /// </summary>
        public void StartLogService()
        {
            lock (_lock)
            {
                if (_logServiceTimer == null)
                {
                    // A due time of 0 with an Infinite period gives a one-shot timer that fires at
                    // once; SendLog re-arms it after each run, so the interval counts from the end
                    // of the previous upload.
                    _logServiceTimer = new Timer(SendLog, null, 0, Timeout.Infinite);
                }
            }
        }

        public void StopLogService()
        {
            lock (_lock)
            {
                if (_logServiceTimer != null)
                {
                    _logServiceTimer.Dispose();
                    _logServiceTimer = null;
                }
            }
        }

        private void SendLog(object state)
        {
            bool uploadFailed = false;
            Sender.Sender sender = new Sender.Sender();
            // Runs outside the lock so logging is not blocked during an upload; each run uses a
            // new Sender.
            bool sent = sender.SendLog(ref uploadFailed);
            Trace.WriteLine("Usage log service: " + (sent ? "a log was sent" : uploadFailed ? "the upload failed" : sender.ErrorMessage));
            lock (_lock)
            {
                // A null timer means StopLogService ran meanwhile, so the cycle ends instead of
                // re-arming a disposed timer.
                if (_logServiceTimer != null)
                {
                    _logServiceTimer.Change(SettingsManager.GetSettings().GetUploadInterval(), Timeout.Infinite);
                }
            }
        }

        private void WriteEntry(Action<XmlWriter> writeValues)
        {
            lock (_lock)
            {
                // The settings are read again for each entry, so turning logging off takes effect
                // at once.
                if (_logFileName == null || !SettingsManager.GetSettings().GetAllowLogging())
                {
                    return;
                }
                StringBuilder entry = new StringBuilder(LogXmlTag.LogEntryBeginTag);
                // The writer appends after the begin tag already in the builder; Fragment
                // conformance allows several top-level elements and no XML declaration.
                using (XmlWriter writer = XmlWriter.Create(entry, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
                {
                    writer.WriteElementString("TimeStamp", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
                    writeValues(writer);
                }
                // The end tag is appended only after the using block disposes the writer, which
                // flushes its buffered output; appending it earlier would misplace it.
                entry.Append(LogXmlTag.LogEntryEndTag).AppendLine();
                File.AppendAllText(_logFileName, entry.ToString());
            }
        }

        private static void WriteValues(XmlWriter writer, object values)
        {
            foreach (PropertyInfo property in values.GetType().GetProperties())
            {
                object value = property.GetValue(values);
                string[] list = value as string[];
                // Each public property becomes an element named after it. A string array such as
                // {"Save","Undo"} becomes Save;Undo, and null becomes empty text. Other values use
                // invariant-culture text, so an enum gives its name.
                writer.WriteElementString(property.Name, list != null ? String.Join(";", list) : Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }
    }
}
