using System;
using System.IO;
using System.Text;
using System.Net;
using System.Windows;
using System.Xml;
using Elnerex.UsageLog.Common;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Checksum;
using System.Text.RegularExpressions;

namespace Elnerex.UsageLog.Sender
{
    /// <summary>
    /// This class will Upload the newest file from the queue which exist in a configureble folder on the system
    /// </summary>
    public class Sender
    {
        #region Constants

        //The size of encrypted/plain message used for handshaking with the server, it is based on the encrytion algorithm used
        //for the Logger Security dll
        internal const int MESSAGE_SIZE     = 39;
        /// <summary>
        /// The native handshake fills this many bytes for the encrypted client challenge and
        /// expects this many for the server challenge, as ClientProcessServerResponse marshals.
        /// </summary>
        internal const int ENCMESSAGE_SIZE  = 88;

        #endregion

        #region Member Fields

        //Member fileds
        private String            _fileName;
        private CookieContainer   _container;
        /// <summary>
        /// Kept between the handshake and AuthenticateServerResponse, because the native library
        /// checks the server response against this same plain message.
        /// </summary>
        private StringBuilder     _orignalMessage;        //Message sent to the server for handshake
        private byte[]            _clientChallenge;       //clientChallenge = clientInflator(orignalMessage)
        private byte[]            _serverResponse;        //serverResponse = SerevrInflator(orignalMessage)
        private byte[]            _serverChallenge;
        /// <summary>
        /// Filled by the native library during authentication and written first into the upload
        /// request body, ahead of the zipped log.
        /// </summary>
        private byte[]            _clientResponse;        //clientResponse = clientInflator(serverChallenge)
        private FileInfo          _fileInfo;
        private HttpWebRequest    _request;
        private HttpWebResponse   _webResponse;
        private String            _errorMessage;
        /// <summary>
        /// Set only by the FileName setter; while true and the name is not empty, GetFileName keeps
        /// this file instead of scanning the log folder.
        /// </summary>
        private bool              _forcedFileName;

        private DateTime          startTime;
        private DateTime          endTime;

        #endregion



        #region Constructor and Properties

        public Sender()
        {
            _fileName        = "";
            _forcedFileName  = false;
        }
        public String FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName         = value; 
                _forcedFileName   = true; 
                // The FileInfo is rebuilt here because the size check, the zip entry and the
                // upload header all read _fileInfo instead of _fileName.
                _fileInfo         = new FileInfo(_fileName);
            }
        }

        public HttpWebRequest Request
        {
            get
            {
                return _request;
            }
            set
            {
                _request = value;
            }
        }

        public HttpWebResponse WebResponse
        {
            get
            {
                return _webResponse;
            }
            set
            {
                _webResponse = value;
            }
        }

        public String ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
            }
        }



        #endregion

        #region Methods

        #region Public methods 

        /// <summary>
        /// Returns true when the handshake is accepted, even if the upload itself then returns
        /// false; only an exception sets uploadFailed and counts toward the backoff.
        /// </summary>
        public bool SendLog(ref bool uploadFailed)
        {
            try
            {
                uploadFailed   = false;
                // A single cookie container is shared by the handshake and upload requests, so any
                // session cookie set during the handshake is sent with the upload.
                _container = new CookieContainer();

                //Check if machine is connected to the internet
                if (!SystemStatus.IsConnected())
                {
                    _errorMessage = "The machine is not connected to the internet";
                    return false;
                }

                //Check if logging is enabled
                if (!(SettingsManager.GetSettings().GetAllowLogging()))
                {
                    _errorMessage = "Logging is not enabled";
                    return false;
                }

                //Find a file to upload to the server
                GetFileName();
                if (_fileName == "" || _fileName == null)
                {
                    _errorMessage = "There are no log files ready to be sent";
                    return false;
                }
                

                //See if file exceeds maximum limit, and if so delete it
                if (LogFileExceedsSizeLimit())
                {
                    // The oversized file has already been deleted here, so the next run picks a
                    // different file.
                    return false;
                }

                //Send the handshake request to the server
                if (!SendGETRequest())
                {
                    return false;
                }

                //Upload the log file to the server
                if (SendUploadRequest())
                {
                    // The file is deleted only after the server answers 200 OK; on any other
                    // result it stays queued for the next run.
                    DeleteUploadedFile();
                }

                // This runs whenever the handshake passes, even if the upload did not return OK,
                // so a non-OK upload still resets the backoff.
                ResetFailedAttemps();

                return true;
            }
            catch (System.Exception)
            {
                uploadFailed = true;
                // An exception from any step, network or native, lengthens the interval instead of
                // deleting the file.
                HandleUploadFailure();
                return false;
            }
        }
        #endregion

        #region Private and Intenral methods

        private bool LogFileExceedsSizeLimit()
        {
            if (_fileInfo.Length > SettingsManager.GetSettings().GetLogFileSizeLimit())
            {
                DeleteUploadedFile();
                return true;
            }

            return false;
        } 

        private bool IsGUID(String expression)
        {
            if (expression != null)
            {
                Regex guidRegEx = new Regex(@"^(\{{0,1}([0-9a-fA-F]){8}-([0-9a-fA-F]){4}-([0-9a-fA-F]){4}-([0-9a-fA-F]){4}-([0-9a-fA-F]){12}\}{0,1})$");
                return guidRegEx.IsMatch(expression);
            }
            return false;
        }

        /// <summary>
        /// Send the handshake request to the server, headers must contain the security information encrypted using LoggerSecurity.dll
        /// </summary>
        internal bool SendGETRequest()
        {
            //Step 1: Inflate the orignal message containing the Handshake "Secret code"

            //Prepare the request object
            GetHTTPWebRequest();

            _orignalMessage  = new StringBuilder(MESSAGE_SIZE);
            _clientChallenge = new byte[ENCMESSAGE_SIZE];

            //Get the orignal plain message - "Secret Code"
            LoggerSecurityWrapper.GetClientChallengeMessage(_orignalMessage,_clientChallenge);

            //Step 2: Prepare the handshake request
            StringBuilder stepName  = LoggerSecurityWrapper.GetClientInitiateStepName();
            StringBuilder stepValue = LoggerSecurityWrapper.GetClientInitiateStepValue();

            //Add custom header, to differenciate this request from HTML requests
            _request.Headers.Add(stepName.ToString(),stepValue.ToString());
            
            // Getting the request stream sends the headers, so the custom step header has to be
            // added before this call.
            Stream stream = _request.GetRequestStream();
            
            //Write the client challenge
            stream.Write(_clientChallenge,0,_clientChallenge.Length);
            
            stream.Close();

            //Step 4:Prepare to process the server response
            _webResponse = (HttpWebResponse)_request.GetResponse();
            
            //Authenticate if you are talking to the right server app
            return AuthenticateServerResponse();

        }
        internal void GetHTTPWebRequest()
        {
           //Create the webrequest object
            _request              = (HttpWebRequest)WebRequest.Create(SettingsManager.GetSettings().GetServerUri());
            _request.CookieContainer       = _container;
            _request.Method       = "POST"; 
            _request.ContentType  = "text/xml";

 
        }
        /// <summary>
        /// Parse the response stream from the server
        /// </summary>
        private void ParseResponseStream()
        {
            Stream responseStream = _webResponse.GetResponseStream();

              XmlDocument xmlResponse = new XmlDocument();
              // The stream is closed even when the answer is not XML, so the connection is released.
              using (responseStream)
              {
                  xmlResponse.Load(responseStream);
              }

              StringBuilder serverResponseName = LoggerSecurityWrapper.GetServerResponseNodeName();
              XmlNode serverResponse           = xmlResponse.DocumentElement.SelectSingleNode(serverResponseName.ToString());
            
              // The server's plain response is expected to be MESSAGE_SIZE bytes and its challenge
              // ENCMESSAGE_SIZE bytes, which are the buffer sizes the native call marshals.
              _serverResponse                  = GetByteArrayFromXMLNode(serverResponse, MESSAGE_SIZE);

              StringBuilder serverMessageName  = LoggerSecurityWrapper.GetServerMessageNodeName();

              XmlNode serverMessage            = xmlResponse.DocumentElement.SelectSingleNode(serverMessageName.ToString());
              
              _serverChallenge                 = GetByteArrayFromXMLNode(serverMessage, ENCMESSAGE_SIZE);

        }

        /// <summary>
        /// The node text is a list of signed byte values separated by '|', and empty tokens are
        /// skipped. For example "-1|65|" gives 255 and 65. If there are more tokens than
        /// MessageLength, an IndexOutOfRangeException is thrown.
        /// </summary>
        private byte[] GetByteArrayFromXMLNode(XmlNode node, int MessageLength)
        {

            //Inflate the plain message
            byte[] message              = new byte[MessageLength];
            //Get the encrytped message from the XML
              string msg                = node.InnerText;
              string[] encMessage       = msg.Split(new Char[] {'|'});
              for(int loop=0;loop<encMessage.Length;loop++)
              {
                  if(encMessage[loop] != "")
                  {
                      long msgPos = Int64.Parse(encMessage[loop]);
                      if (msgPos < 0)
                          msgPos = msgPos + 256;

                      // A value still outside 0..255 after the shift makes Byte.Parse throw an
                      // OverflowException, which SendLog counts as an upload failure.
                      message[loop] = Byte.Parse(msgPos.ToString());
                  }
              }
              return message;
        }
        private bool AuthenticateServerResponse()
        {
            //Parse the server xml response
            ParseResponseStream();

            //Send response to the server
            _clientResponse                 = new byte[MESSAGE_SIZE];
            
            //This will be the second and thir challenges the server must respond to
            bool authenticated = LoggerSecurityWrapper.ClientProcessServerResponse(_orignalMessage,_serverResponse,_serverChallenge,_clientResponse);
            
            //Sever should return SUCCESS, don't care if the server error code
            _webResponse.Close();

            //Server authenticated
            return authenticated;
            
        }
        /// <summary>
        /// Get the next file to upload to server
        /// If there are several files use the one created latest
        /// </summary>
        internal void GetFileName()
        {   
            //If filename is set forcefully, neglect any other is it valid or not
            if(_forcedFileName && !String.IsNullOrEmpty(_fileName))
                return;

            _fileInfo                        = null;
            _fileName                        = null;
            
            GetUploadFileInfo();
            
            if (_fileInfo != null)
            {
                if (!IsValidFile(_fileInfo))
                {
                    DeleteUploadedFile();
                    return;
                }
                
                // The file is opened and closed straight away, so a file that is locked or missing
                // throws here before it is picked for upload.
                FileStream logInfo           = new FileStream(_fileInfo.FullName, FileMode.Open);
                _fileName                    = _fileInfo.FullName;
                logInfo.Close();
            }
        }

        private bool IsValidFile(FileInfo fileInfo)
        {
            // A name shorter than 36 characters is invalid. This test only looks at whether the
            // name starts with a bare GUID.
            if (fileInfo.Name.Length < 36 || !IsGUID(fileInfo.Name.Substring(0,36)))
            {
                return false;
            }

            return true;
        }

        private void GetUploadFileInfo()
        {
            //Select the latest created file
            DirectoryInfo DirInfo               = new DirectoryInfo(SettingsManager.GetSettings().GetLogFolderPath());
             if (DirInfo == null)
             {
                 return;
             }
             _fileInfo                          = null;
             FileInfo[] dirList                 = DirInfo.GetFiles("*.txt", SearchOption.TopDirectoryOnly);

             foreach (FileInfo fi in dirList)
             {
                 // Files whose names are exactly 40 characters long, such as a 36-character GUID
                 // plus ".txt", are skipped and never picked.
                 if (fi.Name.Length == 40)
                 {
                     continue;
                 }

                 if (_fileInfo == null)
                 {
                     _fileInfo = fi;
                 }
                 else if(fi.CreationTime > _fileInfo.CreationTime)
                 {
                     _fileInfo = fi;
                 }

             }
        }
        private void DeleteUploadedFile()
        {
            if (_fileName != null || _fileInfo != null)
            {
                if (_fileName == null)
                {
                    _fileName = _fileInfo.FullName;
                }

                // new FileInfo never returns null, so the inner block always runs; File.Delete
                // does not throw for a file that does not exist.
                _fileInfo = new FileInfo(_fileName);
                if (_fileInfo != null)
                {
                    File.Delete(_fileName);
                    _fileName = null;
                    _fileInfo = null;
                }
            }
        }
        internal bool SetUploadContent()
        {
            using (Stream stream      = _request.GetRequestStream())
            {
                stream.Write(_clientResponse,0,_clientResponse.Length);
                // The client response bytes go first and the zip is then written into this same
                // request stream, so the server reads them back to back.
                return UploadFile();
            }
        }
        internal bool SendUploadRequest()
        {
            //Step 1: Prepare the HTTP request
            GetHTTPWebRequest();
            //Step 2: Add the upload headers
            AddUploadHTTPheaders();
            //Step 3: Write the request
            if (!SetUploadContent())
            {
                return false;
            }
            //Step 4: Check to see if server has retured SUCCESS
            return GetServerResponseStatus();
        }

        internal bool GetServerResponseStatus()
        {
            bool status = false;
            //Parse the server response
            _webResponse = (HttpWebResponse)_request.GetResponse();
            
            //Check if the server response is OK
            if(_webResponse.StatusCode == HttpStatusCode.OK)
                status = true;
            
            _webResponse.Close();

            return status;
        }

        internal void AddUploadHTTPheaders( )
        {
            StringBuilder stepName  = LoggerSecurityWrapper.GetClientUploadStepName();
            StringBuilder stepValue = LoggerSecurityWrapper.GetClientUploadStepValue();
            
            //Add custom header, to differenciate this request from HTML requests
            _request.Headers.Add(stepName.ToString(),stepValue.ToString());
            
            //Add custom header, to pass the name of the client log file
            //this will help the server to name it and store it appropriately 
            StringBuilder fileNameHdr = LoggerSecurityWrapper.GetFileNameHdr();

            //Get file name
            string upLoadFileName = ZipEntry.CleanName(Path.GetFileNameWithoutExtension(_fileInfo.FullName) + ".zip");
            
            _request.Headers.Add(fileNameHdr.ToString(), upLoadFileName);

        }

        private void ResetFailedAttemps()
        {
            int numFailedAttempts         = 0;
            long defaultUploadInterval    = 4 * 60 * 60 * 1000; //4 hours
            SettingsManager.GetSettings().SetUploadInterval(defaultUploadInterval);
            SettingsManager.GetSettings().SetFailedAttempts(numFailedAttempts);
        }

        private void HandleUploadFailure()
        {
            long maxInterval                 = 96 * 60 * 60 * 1000; //4 days
            int numFailedAttempts            = SettingsManager.GetSettings().GetFailedAttempts();

            ++numFailedAttempts;

            // Every tenth consecutive failure adds 4 hours to the interval, up to 96 hours; the
            // count then restarts at 1 rather than 0.
            if (numFailedAttempts >= 10)
            {
                long uploadInterval                = SettingsManager.GetSettings().GetUploadInterval();
                uploadInterval                     = uploadInterval + (4 * 60 * 60 * 1000); //Add 4 more hours to the upload interval

                // An increase that would go past 96 hours is dropped, leaving the interval at its
                // last value, so from the 4-hour default it tops out at 96 hours.
                if (uploadInterval <= maxInterval)
                {
                    SettingsManager.GetSettings().SetUploadInterval(uploadInterval);
                }

                numFailedAttempts = 1;
            }


            SettingsManager.GetSettings().SetFailedAttempts(numFailedAttempts);
        }
        internal bool UploadFile()
        {
            
            if (_fileName == "" || _fileInfo == null)
            {
                return false;
            }
           
            Crc32            crc32          = new Crc32();
            MemoryStream     mystream       = new System.IO.MemoryStream();
            ZipOutputStream  zipOutStream   = new ZipOutputStream(mystream);

            using (FileStream logInfo = new FileStream(_fileName, FileMode.Open))
            {

                ZipEntry entry = new ZipEntry(ZipEntry.CleanName(Path.GetFileName(_fileInfo.FullName)));

                entry.DateTime = _fileInfo.LastWriteTime;
                entry.Size = logInfo.Length;
                entry.ZipFileIndex = 1;

                //Fill the binaray data
                byte[] logData = new byte[logInfo.Length];
                // A single Read may return fewer bytes than asked for; the CRC and the zip entry
                // assume the whole file was read.
                logInfo.Read(logData, 0, logData.Length);
                crc32.Reset();
                crc32.Update(logData);
                entry.Crc = crc32.Value;

                //Add the data to the zip entry
                zipOutStream.PutNextEntry(entry);
                zipOutStream.Write(logData, 0, logData.Length);
                // Finish writes the zip central directory, so the memory buffer holds a complete
                // archive before it is copied into the request.
                zipOutStream.Finish();

            }
              
                #region ** Write the final request
                    using (Stream requestStream = _request.GetRequestStream())
                    {
                        mystream.WriteTo(requestStream);
                    }       
                #endregion
            
            zipOutStream.Close();
            mystream.Close();

            return true;
        }
        #endregion

        #endregion
    }
   
}
