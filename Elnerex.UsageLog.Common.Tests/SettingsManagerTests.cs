/*
 * Checks SettingsManager against a new temporary folder per test: that setters persist through the
 * per-user file so a fresh GetSettings reads them back, and that values absent from the per-user
 * file fall back to the shipped file beside the assembly.
 */
using System;
using System.IO;
using NUnit.Framework;

namespace Elnerex.UsageLog.Common.Tests
{
    [TestFixture]
    public class SettingsManagerTests
    {
        [SetUp]
        public void PointApplicationDataAtTempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "settings-tests-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            // On Linux and macOS .NET resolves SpecialFolder.ApplicationData from XDG_CONFIG_HOME,
            // so the per-user settings land in this folder rather than the real one.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        }

        [Test]
        public void SavedValuesAreReadBackByAFreshLoad()
        {
            SettingsManager.GetSettings().SetUploadInterval(8 * 60 * 60 * 1000);
            SettingsManager.GetSettings().SetFailedAttempts(3);

            Assert.AreEqual(8 * 60 * 60 * 1000, SettingsManager.GetSettings().GetUploadInterval());
            Assert.AreEqual(3, SettingsManager.GetSettings().GetFailedAttempts());
        }

        [Test]
        public void ShippedValuesApplyWhereThePerUserFileHasNone()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsManager.UserSettingsPath));
            File.WriteAllText(SettingsManager.UserSettingsPath,
                "<UsageLogSettings><ServerUri>http://localhost:5099/</ServerUri><LogFolderPath>my-logs</LogFolderPath></UsageLogSettings>");

            SettingsManager settings = SettingsManager.GetSettings();
            Assert.AreEqual("http://localhost:5099/", settings.GetServerUri());
            // The file above sets no UploadInterval, FailedAttempts or AllowLogging, so these
            // values come from the shipped file.
            Assert.AreEqual(4 * 60 * 60 * 1000, settings.GetUploadInterval());
            Assert.AreEqual(0, settings.GetFailedAttempts());
            Assert.IsTrue(settings.GetAllowLogging());
            Assert.AreEqual(Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), "my-logs"), settings.GetLogFolderPath());
        }
    }
}
