using System;
using System.Net;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using System.Net.NetworkInformation;


namespace Elnerex.UsageLog.Sender
{
    //This class can be used to upload a usage log etc., to the server from the logger client 
    public class FileUploader
    {
        string _URIAddress;
        private static RemoteCertificateValidationCallback _certificateValidationCallback;

        public FileUploader(string URIAddress)
        {
            _URIAddress = URIAddress;
            // The trailing slash lets the file name be appended straight onto the address to build
            // the PUT target.
            if (!_URIAddress.EndsWith("/"))
            {
                _URIAddress += "/";
            }
        }
    
        //Upload a single file.
        public bool UploadFile(string fileName, ref string errMessage)
        {
            WebClient webClient = new WebClient();
            
            RemoteCertificateValidationCallback currentCallBackHandler = ServicePointManager.ServerCertificateValidationCallback;
            if (_certificateValidationCallback == null)
            {
                _certificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);
            }
            // This chains onto any existing handler on the process-wide callback. It is added
            // again on every upload, so the delegate list grows with each call.
            ServicePointManager.ServerCertificateValidationCallback = currentCallBackHandler + _certificateValidationCallback;
            
            try
            {
                
                //Step 1: get the file name from the URL
                FileInfo fileInfo    = new FileInfo(fileName);
                
                //Step 2: upload the file
                webClient.UploadFile(_URIAddress + fileInfo.Name, "PUT",fileInfo.FullName);
                
                return true;
            }
            catch(Exception ex)
            {
                // errMessage is passed by reference, so the caller gets the failure reason.
                errMessage = ex.Message;
                return false;
            }
        }

        private static bool ValidateServerCertificate(object sender1, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
