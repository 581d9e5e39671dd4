/*
 * Serves usage-log settings from two XML documents, looking in the per-user one before the shipped
 * one beside the assembly, and parses each value when asked. Each GetSettings call reloads both
 * files, so an instance is a snapshot that misses saves made through other instances. Setters
 * change only the per-user document and save it at once.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Elnerex.UsageLog.Common
{
    /// <summary>
    /// The usage-log settings: the values shipped beside this assembly in UsageLogSettings.xml,
    /// overridden by the per-user file of the same form in the user's application-data folder.
    /// The setters save into the per-user file.
    /// </summary>
    public class SettingsManager
    {
        private const string SettingsFileName = "UsageLogSettings.xml";
        private const string RootName         = "UsageLogSettings";

        private readonly XmlDocument _shipped;
        private readonly XmlDocument _user;

        private SettingsManager()
        {
            _shipped = Load(Path.Combine(AppContext.BaseDirectory, SettingsFileName));
            _user    = Load(UserSettingsPath);
        }

        /// <summary>
        /// Loads the settings from their files as they are now.
        /// </summary>
        public static SettingsManager GetSettings()
        {
            return new SettingsManager();
        }

        public static string UserSettingsPath
        {
            get
            {
                return Path.Combine(UserFolder, "Elnerex", "UsageLog", SettingsFileName);
            }
        }

        private static string UserFolder
        {
            get
            {
                // The Create option makes the folder if it is absent; on Linux and macOS its
                // location follows XDG_CONFIG_HOME.
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
            }
        }

        public bool GetAllowLogging()
        {
            // A setting missing from both files reads as an empty string, on which this parse and
            // the numeric ones below throw FormatException.
            return Boolean.Parse(GetValue("AllowLogging"));
        }

        public long GetLogFileSizeLimit()
        {
            return Int64.Parse(GetValue("LogFileSizeLimit"), CultureInfo.InvariantCulture);
        }

        public string GetLogFolderPath()
        {
            // A relative value such as my-logs lands under the application-data folder, while an
            // absolute one replaces it, as Path.Combine does.
            string folder = Path.Combine(UserFolder, GetValue("LogFolderPath"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public string GetServerUri()
        {
            return GetValue("ServerUri");
        }

        public long GetUploadInterval()
        {
            return Int64.Parse(GetValue("UploadInterval"), CultureInfo.InvariantCulture);
        }

        public void SetUploadInterval(long milliseconds)
        {
            SetValue("UploadInterval", milliseconds.ToString(CultureInfo.InvariantCulture));
        }

        public int GetFailedAttempts()
        {
            return Int32.Parse(GetValue("FailedAttempts"), CultureInfo.InvariantCulture);
        }

        public void SetFailedAttempts(int failedAttempts)
        {
            SetValue("FailedAttempts", failedAttempts.ToString(CultureInfo.InvariantCulture));
        }

        private string GetValue(string name)
        {
            // A per-user element wins even when blank: it yields an empty string, not the shipped
            // value, because the fallback runs only when the node is absent.
            XmlNode node = _user.DocumentElement.SelectSingleNode(name) ?? _shipped.DocumentElement.SelectSingleNode(name);
            return node == null ? "" : node.InnerText.Trim();
        }

        private void SetValue(string name, string value)
        {
            XmlNode node = _user.DocumentElement.SelectSingleNode(name);
            if (node == null)
            {
                // Only settings that have been set are added, so the per-user file does not copy
                // the shipped values.
                node = _user.DocumentElement.AppendChild(_user.CreateElement(name));
            }
            node.InnerText = value;
            Directory.CreateDirectory(Path.GetDirectoryName(UserSettingsPath));
            _user.Save(UserSettingsPath);
        }

        private static XmlDocument Load(string path)
        {
            XmlDocument document = new XmlDocument();
            if (File.Exists(path))
            {
                document.Load(path);
            }
            else
            {
                // The root element keeps DocumentElement non-null for GetValue and SetValue when a
                // file is absent.
                document.AppendChild(document.CreateElement(RootName));
            }
            return document;
        }
    }
}
