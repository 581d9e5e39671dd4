using System;
using NUnit.Framework;
using Elnerex.UsageLog.Sender;
using Elnerex.UsageLog.Common;
using System.IO;

namespace Elnerex.UsageLog.Sender.Tests
{
    /// <summary>
    /// Nunit text fixture for testing the "Log Sender - The client part" of the Log module to upload the logfiles to the server
    /// The log module uploads log file to the log server.
    /// </summary>
    [TestFixture]
    public class LogSenderTests
    {
        #region Member Fileds
        private Sender _sender            = null;
        private String        _logOutFileName    = "";
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public LogSenderTests()
        {
           
        }

        #region Test Methods
        /// <summary>
        /// Test to see if the log file is retrieved
        /// </summary>
        [Test]
        public void GetFileNameTest()
        {
            _sender.GetFileName();
            // The test log file is the only one in the log folder, so it is the one found.
            Assert.AreEqual(_logOutFileName,_sender.FileName);
        }

        /// <summary>
        /// This will test the request sent for the Handshake
        /// </summary>
        [Test]
        public void SendGETRequestTest()
        {
            // This needs the configured server and the native LoggerSecurity.dll to be reachable.
            Assert.IsTrue(_sender.SendGETRequest());
            
        }
        [Test]
        public void SendUploadRequestTest()
        {
            // Setting FileName forces this file, so GetFileName would not replace it with the
            // newest file in the folder.
            _sender.FileName = _logOutFileName;

            _sender.GetHTTPWebRequest();
            _sender.AddUploadHTTPheaders();
            // SetUploadContent writes _clientResponse, which is only set by a successful
            // SendGETRequest, so this test depends on SendGETRequestTest having run first on the
            // same sender.
            Assert.IsTrue(_sender.SetUploadContent());
            Assert.IsTrue(_sender.GetServerResponseStatus());
        }
        #endregion

        #region Test fixture methods

        /// <summary>
        /// Runs once and does all the required inits.
        /// </summary>
        [TestFixtureSetUp]
        public void TestFixtureSetUp()
        {
            //Create the sender instance
            _sender           = new Sender();
 
            //Copy the log file into the correct folder
            string logFolder  = SettingsManager.GetSettings().GetLogFolderPath();
            if (!logFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                logFolder += Path.DirectorySeparatorChar;
            }

            // The name starts with a valid GUID and is longer than 40 characters, so a scan by
            // GetFileName picks it instead of deleting it as invalid.
            _logOutFileName   = logFolder + "00000000-0000-0000-0000-000000000000100.txt";

            using (FileStream inStream = new FileStream("TestData.xml", FileMode.Open))
            {
                 // Create truncates an existing file, so no old bytes stay at its end.
                 FileStream outStream = new FileStream(_logOutFileName, FileMode.Create);
                 byte[] outByte = new byte[inStream.Length];
                 inStream.Read(outByte, 0, outByte.Length);
                 outStream.Write(outByte, 0, outByte.Length);
                 outStream.Close();
            }

        }

        /// <summary>
        /// Runs once and cleans up all the instances.
        /// </summary>
        [TestFixtureTearDown]
        public void TestFixtureTearDown()
        {

        }
        #endregion
    }
}
