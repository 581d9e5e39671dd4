// Stand-in for the Outlook mailer, Elnerex.MmOutlookMailer.Mailer: instead of opening a new
// Outlook mail, it writes the mail it would create (subject, attachment, body) as a file
// "<attachment name>.mail.txt" in the temp folder.
using System.IO;

namespace Elnerex.MmOutlookMailer
{
    public static class Mailer
    {
        public static void CreateOutlookMail(string attachmentPath, string body)
        {
            string subject = Path.GetFileName(attachmentPath);
            File.WriteAllText(Path.Combine(Path.GetTempPath(), subject + ".mail.txt"),
                "Subject: " + subject + "\nAttachment: " + attachmentPath + "\n\n" + body + "\n");
        }
    }
}
