using System;
using System.Threading;

namespace Elnerex.MmPlayerExport
{
    class Mailer
    {
        internal static bool CreateOutlookEmail(string attachmentPath)
        {
            //If the Outlook COM object is not found then go to Mapi. The mail is created on a separate thread.
            //This is so as not to cause a deadlock because of the execution of Mapi on MM main thread.
            
            //Get the COM Object type for Outlook.Application           
            Type outlookType = Type.GetTypeFromProgID("Outlook.Application");

            Thread mailerThread = null;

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
            // The message body is looked up in the host's language, as on this thread.
            mailerThread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            // Each thread gets the path of its own call.
            mailerThread.Start(attachmentPath);
            
            // Always true. Failures on the worker thread are never reported back to the caller.
            return true;
        }

        private static void StartOutlookMail(object attachmentPath)
        {
            Elnerex.MmOutlookMailer.Mailer.CreateOutlookMail((string)attachmentPath,MmPlayerExport.MessagBody);
        }

        private static void StartMail(object attachmentPath)
        {
            MAPI Mapi = new MAPI();

            Mapi.AddAttachment((string)attachmentPath);

            // The subject is the attachment's file name, e.g. "Plan.pdf".
            Mapi.SendMailPopup(System.IO.Path.GetFileName((string)attachmentPath), MmPlayerExport.MessagBody);
        }

        public Mailer()
        {
        }
    }
}
