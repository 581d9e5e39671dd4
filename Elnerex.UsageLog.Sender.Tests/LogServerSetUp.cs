/*
 * Runs once before the fixtures of this namespace: it moves the per-user settings under a new
 * temporary root, starts LogServer.Program on a free loopback port in a background thread, and
 * writes settings pointing the Sender at it. Root, Store and ServerUri are static so the fixtures
 * share that server and its folders.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NUnit.Framework;
using Elnerex.UsageLog.Common;

namespace Elnerex.UsageLog.Sender.Tests
{
    /// <summary>
    /// Starts the log-server stand-in and points the per-user settings at it and at a log folder
    /// of this run, before any fixture of this namespace runs.
    /// </summary>
    [SetUpFixture]
    public class LogServerSetUp
    {
        public static string Root;
        public static string Store;
        public static string ServerUri;

        [OneTimeSetUp]
        public void StartServer()
        {
            Root = Path.Combine(Path.GetTempPath(), "sender-tests-" + Guid.NewGuid());
            Store = Path.Combine(Root, "store");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
            int port = FreePort();
            ServerUri = "http://127.0.0.1:" + port + "/";
            new Thread(() => Elnerex.UsageLog.LogServer.Program.Main(new[] { port.ToString(), Store })) { IsBackground = true }.Start();
            WriteSettings(ServerUri + "UsageLog/", Path.Combine(Root, "Logs"), "true", 1048576);
            // Main creates the store folder just before it listens, so this waits for that folder,
            // at most 100 times 50 ms or five seconds, then goes on either way.
            for (int i = 0; i < 100 && !Directory.Exists(Store); i++)
            {
                Thread.Sleep(50);
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is released at once for the caller to
            // use.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void WriteSettings(string serverUri, string logFolder, string allowLogging, long sizeLimit)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsManager.UserSettingsPath));
            File.WriteAllText(SettingsManager.UserSettingsPath,
                "<UsageLogSettings><ServerUri>" + serverUri + "</ServerUri><LogFolderPath>" + logFolder +
                "</LogFolderPath><AllowLogging>" + allowLogging + "</AllowLogging><LogFileSizeLimit>" + sizeLimit +
                "</LogFileSizeLimit></UsageLogSettings>");
        }
    }
}
