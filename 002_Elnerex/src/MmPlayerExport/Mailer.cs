using System;
using System.Threading;

namespace Elnerex.MmPlayerExport
{
    class Mailer
    {
        static string gAttachmentPath = string.Empty;
        internal static bool CreateOutlookEmail(string attachmentPath)
        {
            //If the Outlook COM object is not found then go to Mapi. The mail is created on a separate thread.
            //This is so as not to cause a deadlock because of the execution of Mapi on MM main thread.
            
            //Get the COM Object type for Outlook.Application           
            Type outlookType = Type.GetTypeFromProgID("Outlook.Application");

            Thread mailerThread = null;

            // Holds the path of the most recent call. The worker thread reads it only once it
            // runs.
            gAttachmentPath = attachmentPath;
           
            // Outlook is used only when its ProgID is registered; otherwise MAPI is used.
            if (outlookType != null)
            {
                mailerThread = new Thread(StartOutlookMail);
            }
            else
            {
                mailerThread=new Thread(StartMail);
            }
            
            mailerThread.Priority = ThreadPriority.Normal;
            // Must be set before Start, and the mail code runs in a single-threaded apartment.
            mailerThread.SetApartmentState(ApartmentState.STA);
            mailerThread.Start();
            
            // Always true. Failures on the worker thread are never reported back to the caller.
            return true;
        }

        private static void StartOutlookMail()
        {
            Elnerex.MmOutlookMailer.Mailer.CreateOutlookMail(gAttachmentPath,MmPlayerExport.MessagBody);
        }

        private static void StartMail()
        {
            MAPI Mapi = new MAPI();

            Mapi.AddAttachment(gAttachmentPath);

            // The subject is the attachment's file name, e.g. "Plan.pdf".
            Mapi.SendMailPopup(System.IO.Path.GetFileName(gAttachmentPath), MmPlayerExport.MessagBody);
        }

        public Mailer()
        {
        }
    }
}
