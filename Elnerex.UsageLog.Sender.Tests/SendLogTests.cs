/*
 * Drives Sender and FileUploader against the LogServer program started by LogServerSetUp, with a
 * new log folder for each test. The tests fix which log SendLog sends and which it deletes or
 * keeps, how a bad handshake leaves logs in place, and how FailedAttempts and UploadInterval move
 * after successes and failures.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using NUnit.Framework;
using Elnerex.UsageLog.Common;

namespace Elnerex.UsageLog.Sender.Tests
{
    [TestFixture]
    public class SendLogTests
    {
        /// <summary>
        /// One hour in milliseconds, 3,600,000, the unit of UploadInterval.
        /// </summary>
        private const long Hour = 60 * 60 * 1000;
        private string _logFolder;

        [SetUp]
        public void UseNewLogFolder()
        {
            _logFolder = Path.Combine(LogServerSetUp.Root, Guid.NewGuid().ToString());
            // Rewriting the whole per-user file also drops any UploadInterval or FailedAttempts an
            // earlier test saved, so both fall back to the shipped values.
            LogServerSetUp.WriteSettings(LogServerSetUp.ServerUri + "UsageLog/", _logFolder, "true", 1048576);
        }

        private string WriteLog(string name, string content)
        {
            string path = Path.Combine(SettingsManager.GetSettings().GetLogFolderPath(), name);
            File.WriteAllText(path, content);
            return path;
        }

        private static bool SendLog(out string errorMessage)
        {
            bool failed = false;
            Sender sender = new Sender();
            bool sent = sender.SendLog(ref failed);
            errorMessage = sender.ErrorMessage;
            return sent && !failed;
        }

        [Test]
        public void SendLogUploadsTheNewestLogAndResetsTheBackoff()
        {
            string older = WriteLog(Guid.NewGuid() + "-older.txt", "<LogEntry>older</LogEntry>");
            // The pause is there so that newest has the later write time.
            Thread.Sleep(50);
            string newest = WriteLog(Guid.NewGuid() + "-newest.txt", "<LogEntry>newest</LogEntry>");
            SettingsManager.GetSettings().SetFailedAttempts(5);
            SettingsManager.GetSettings().SetUploadInterval(12 * Hour);

            string error;
            Assert.IsTrue(SendLog(out error), error);

            // The server saves an upload under its X-UsageLog-FileName header; this expects the
            // log's name with .zip and one entry named like the log.
            string zip = Path.Combine(LogServerSetUp.Store, Path.GetFileNameWithoutExtension(newest) + ".zip");
            using (ZipFile zipFile = new ZipFile(zip))
            using (StreamReader reader = new StreamReader(zipFile.GetInputStream(0)))
            {
                Assert.AreEqual(Path.GetFileName(newest), zipFile[0].Name);
                Assert.AreEqual("<LogEntry>newest</LogEntry>", reader.ReadToEnd());
            }
            Assert.IsFalse(File.Exists(newest));
            Assert.IsTrue(File.Exists(older));
            Assert.AreEqual(0, SettingsManager.GetSettings().GetFailedAttempts());
            // The 12 hours set above return to 4, so a success resets the interval as well as the
            // count.
            Assert.AreEqual(4 * Hour, SettingsManager.GetSettings().GetUploadInterval());
        }

        [Test]
        public void AWrongServerAnswerFailsTheHandshakeAndKeepsTheLog()
        {
            int port = LogServerSetUp.FreePort();
            HttpListener wrongServer = new HttpListener();
            wrongServer.Prefixes.Add("http://127.0.0.1:" + port + "/");
            wrongServer.Start();
            wrongServer.BeginGetContext(result =>
            {
                HttpListenerContext context = wrongServer.EndGetContext(result);
                // Three numbers where the LogServer program sends 39 signed bytes, so the Sender
                // must reject this as a failed handshake.
                byte[] answer = System.Text.Encoding.UTF8.GetBytes(
                    "<Handshake><ServerResponse>1|2|3</ServerResponse><ServerChallenge>-1|65</ServerChallenge></Handshake>");
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }, null);
            LogServerSetUp.WriteSettings("http://127.0.0.1:" + port + "/", _logFolder, "true", 1048576);
            string log = WriteLog(Guid.NewGuid() + "-log.txt", "<LogEntry/>");

            string error;
            Assert.IsFalse(SendLog(out error));
            Assert.IsTrue(File.Exists(log));
            wrongServer.Stop();
        }

        [Test]
        public void SendLogRulesPickWhatToSend()
        {
            string error;
            // A name that is a bare GUID plus .txt counts as not ready, so it is neither sent nor
            // deleted.
            string beingWritten = WriteLog(Guid.NewGuid() + ".txt", "<LogEntry/>");
            Assert.IsFalse(SendLog(out error));
            Assert.AreEqual("There are no log files ready to be sent", error);
            Assert.IsTrue(File.Exists(beingWritten));

            // A name not built on a GUID is deleted without being sent.
            string notGuid = WriteLog("not-a-guid-log-file-name-of-forty-plus-characters.txt", "<LogEntry/>");
            Assert.IsFalse(SendLog(out error));
            Assert.IsFalse(File.Exists(notGuid));

            // With LogFileSizeLimit at 10 bytes, the 40-byte log below is deleted instead of sent.
            LogServerSetUp.WriteSettings(LogServerSetUp.ServerUri, _logFolder, "true", 10);
            string tooBig = WriteLog(Guid.NewGuid() + "-big.txt", "<LogEntry>more than ten bytes</LogEntry>");
            Assert.IsFalse(SendLog(out error));
            Assert.IsFalse(File.Exists(tooBig));

            // With AllowLogging false, SendLog refuses with that message and leaves the new log in
            // place.
            LogServerSetUp.WriteSettings(LogServerSetUp.ServerUri, _logFolder, "false", 1048576);
            string kept = WriteLog(Guid.NewGuid() + "-kept.txt", "<LogEntry/>");
            Assert.IsFalse(SendLog(out error));
            Assert.AreEqual("Logging is not enabled", error);
            Assert.IsTrue(File.Exists(kept));
        }

        [Test]
        public void EveryTenthFailureAddsFourHoursUpToNinetySix()
        {
            // Nothing listens on a freshly found free port, so each of the sends below fails.
            LogServerSetUp.WriteSettings("http://127.0.0.1:" + LogServerSetUp.FreePort() + "/", _logFolder, "true", 1048576);
            WriteLog(Guid.NewGuid() + "-log.txt", "<LogEntry/>");
            SettingsManager.GetSettings().SetUploadInterval(4 * Hour);
            string error;
            for (int i = 0; i < 10; i++)
            {
                Assert.IsFalse(SendLog(out error));
            }
            // Ten failures take the interval from 4 to 8 hours and leave FailedAttempts at 1.
            Assert.AreEqual(8 * Hour, SettingsManager.GetSettings().GetUploadInterval());
            Assert.AreEqual(1, SettingsManager.GetSettings().GetFailedAttempts());

            // With the count at 9 the next failure is a tenth one: 92 hours becomes 96, and the
            // repeat from 96 stays at 96, the cap.
            SettingsManager.GetSettings().SetUploadInterval(92 * Hour);
            SettingsManager.GetSettings().SetFailedAttempts(9);
            SendLog(out error);
            Assert.AreEqual(96 * Hour, SettingsManager.GetSettings().GetUploadInterval());
            SettingsManager.GetSettings().SetFailedAttempts(9);
            SendLog(out error);
            Assert.AreEqual(96 * Hour, SettingsManager.GetSettings().GetUploadInterval());
        }

        [Test]
        public void FileUploaderPutsAWholeFile()
        {
            string file = Path.Combine(LogServerSetUp.Root, "upload-" + Guid.NewGuid() + ".bin");
            byte[] content = new byte[70000];
            new Random(7).NextBytes(content);
            File.WriteAllBytes(file, content);
            // The server names a PUT after the last URL segment, so the check below needs the
            // upload URL to end in the file's name.
            FileUploader uploader = new FileUploader(LogServerSetUp.ServerUri + "files");

            string error = null;
            Assert.IsTrue(uploader.UploadFile(file, ref error));
            CollectionAssert.AreEqual(content, File.ReadAllBytes(Path.Combine(LogServerSetUp.Store, Path.GetFileName(file))));
            Assert.IsFalse(uploader.UploadFile(file + ".missing", ref error));
        }
    }
}
