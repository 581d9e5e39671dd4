/*
 * Collects attachment paths and then opens the mail client's send window through Simple MAPI.
 * SendMailPopup copies the paths into an unmanaged array of MapiFileDesc referenced by a
 * MapiMessage with no recipients. It calls MAPISendMail with the logon and dialog flags, shows a
 * message box for any other result than success, and frees the array afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Elnerex.MmPlayerExport
{
    /// <summary>
    /// Sends a mail through Simple MAPI (MAPI32.DLL), letting the mail client show its window.
    /// </summary>
    class MAPI
    {
        /// <summary>
        /// Simple MAPI flags: MAPI_LOGON_UI allows a logon prompt and MAPI_DIALOG shows the message
        /// window to the user.
        /// </summary>
        private const int MAPI_LOGON_UI = 0x00000001;
        private const int MAPI_DIALOG = 0x00000008;
        private const int SUCCESS_SUCCESS = 0;

        /// <summary>
        /// Paths are kept in the order added, and each SendMailPopup attaches all of those added so
        /// far.
        /// </summary>
        private List<string> _attachments = new List<string>();

        public void AddAttachment(string path)
        {
            _attachments.Add(path);
        }

        /// <summary>
        /// Opens the mail client's window with the subject, body and attachments. A result other
        /// than success is shown to the user.
        /// </summary>
        public void SendMailPopup(string subject, string body)
        {
            MapiMessage message = new MapiMessage();
            message.subject = subject;
            message.noteText = body;
            // The marshalled size of one entry; the unmanaged block holds one entry per
            // attachment, back to back.
            int size = Marshal.SizeOf(typeof(MapiFileDesc));
            message.files = Marshal.AllocHGlobal(size * _attachments.Count);
            message.fileCount = _attachments.Count;
            for (int i = 0; i < _attachments.Count; i++)
            {
                MapiFileDesc file = new MapiFileDesc();
                // In Simple MAPI a position of -1 means the attachment is not placed at a point in
                // the body text.
                file.position = -1;
                file.pathName = _attachments[i];
                file.fileName = Path.GetFileName(_attachments[i]);
                // Entry i is written at files + i × size, so with a 24-byte entry the third one
                // starts at offset 48. StructureToPtr allocates the ANSI strings that
                // DestroyStructure frees later.
                Marshal.StructureToPtr(file, new IntPtr(message.files.ToInt64() + i * size), false);
            }
            try
            {
                // No session handle and no parent window are given; MapiMessage is a class, so it
                // is marshalled as a pointer to its fields.
                int result = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
                if (result != SUCCESS_SUCCESS)
                {
                    // MapiError0 to MapiError26 tell Simple MAPI's result codes 0 to 26.
                    string text = MmPlayerExport.ResourceManager.GetString("MapiError" + result, MmPlayerExport.Culture)
                        ?? String.Format(MmPlayerExport.MAPIErrorString, result);
                    MessageBox.Show(text, MmPlayerExport.MapiError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            finally
            {
                // The finally block frees each entry's strings and then the block, even if
                // MAPISendMail throws.
                for (int i = 0; i < _attachments.Count; i++)
                {
                    Marshal.DestroyStructure(new IntPtr(message.files.ToInt64() + i * size), typeof(MapiFileDesc));
                }
                Marshal.FreeHGlobal(message.files);
            }
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr uiParam, MapiMessage message, int flags, int reserved);

        /// <summary>
        /// The field order mirrors the Simple MAPI message layout; strings left unset are
        /// marshalled as null pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        /// <summary>
        /// A struct, so StructureToPtr writes each entry inline in the unmanaged array.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string pathName;
            public string fileName;
            public IntPtr fileType;
        }
    }
}
