/*
 * Binds the handshake functions of the native LoggerSecurity.dll through P/Invoke and turns the
 * ANSI strings it returns into StringBuilders for Sender. Sender first calls
 * GetClientChallengeMessage to get the plain secret and the encrypted client challenge, then
 * ClientProcessServerResponse to check the server's reply and produce the client response. The
 * name and value getters supply the custom header names and the XML node names used on both
 * requests.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Sender
{
    /// <summary>
    /// Holds no state, so each call goes straight to the native library; the DLL is only loaded on
    /// the first call, so a missing DLL shows up as an exception at that call, not at startup.
    /// </summary>
    public static class  LoggerSecurityWrapper
    {
        #region Handshake wrapper methods

        /// <summary>
        /// No buffer length is passed, so the caller must size both buffers: Sender gives a
        /// StringBuilder with capacity MESSAGE_SIZE and a byte array of ENCMESSAGE_SIZE.
        /// </summary>
        [DllImport("LoggerSecurity.dll", EntryPoint = "?GetClientChallengeMessage@CmjHandShake@@SAXPAE0@Z", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public extern static void GetClientChallengeMessage([MarshalAs(UnmanagedType.LPStr)] StringBuilder orignalMessage, byte[] encryptedMessage);

        /// <summary>
        /// Takes the original message from GetClientChallengeMessage plus the server response and
        /// server challenge parsed from the reply XML. It fills clientResponse, which
        /// SetUploadContent writes first into the upload body.
        /// </summary>
        [DllImport("LoggerSecurity.dll", EntryPoint = "?ClientProcessServerResponse@CmjHandShake@@SA_NPAE000@Z", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public extern static Boolean ClientProcessServerResponse([MarshalAs(UnmanagedType.LPStr)] StringBuilder orignalMessage, [MarshalAs(UnmanagedType.LPArray,SizeConst=Sender.MESSAGE_SIZE)] byte[] serverResponseMessage, [MarshalAs(UnmanagedType.LPArray,SizeConst=Sender.ENCMESSAGE_SIZE)] byte[] serverChallengeMessage, [MarshalAs(UnmanagedType.LPArray, SizeConst = Sender.MESSAGE_SIZE)] byte[] clientResponseMessage);

        /// <summary>
        /// These functions return a pointer to an ANSI string that the native library owns, so it
        /// is taken as an IntPtr and copied into a new StringBuilder, and never freed here.
        /// </summary>
        [DllImport("LoggerSecurity.dll", EntryPoint = "?GetClientChallengeMsgName@CmjHandShake@@SAPADXZ", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr GetClientChallengeMsgNamePointer();

        [DllImport("LoggerSecurity.dll", EntryPoint = "?GetClientInitiateStepName@CmjHandShake@@SAPADXZ", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr GetClientInitiateStepNamePointer();

        [DllImport("LoggerSecurity.dll", EntryPoint = "?GetClientInitiateStepValue@CmjHandShake@@SAPADXZ", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr GetClientInitiateStepValuePointer();

        [DllImport("LoggerSecurity.dll" ,EntryPoint = "?GetServerResponseNodeName@CmjHandShake@@SAPADXZ",ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr GetServerResponseNodeNamePointer();

        [DllImport("LoggerSecurity.dll" ,EntryPoint = "?GetServerMessageNodeName@CmjHandShake@@SAPADXZ",ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr GetServerMessageNodeNamePointer();

        [DllImport("LoggerSecurity.dll", EntryPoint = "?GetClientUploadStepName@CmjHandShake@@SAPADXZ", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr GetClientUploadStepNamePointer();

        [DllImport("LoggerSecurity.dll", EntryPoint = "?GetClientUploadStepValue@CmjHandShake@@SAPADXZ", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr GetClientUploadStepValuePointer();

        [DllImport("LoggerSecurity.dll", EntryPoint = "?GetFileNameHdr@CmjHandShake@@SAPADXZ", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr GetFileNameHdrPointer();

        public static StringBuilder GetClientChallengeMsgName()
        {
            // A null pointer from the native side gives null from PtrToStringAnsi, and the
            // StringBuilder built from it is empty.
            return new StringBuilder(Marshal.PtrToStringAnsi(GetClientChallengeMsgNamePointer()));
        }

        public static StringBuilder GetClientInitiateStepName()
        {
            // Sender adds this name, with the value below, as a custom header on the handshake
            // POST.
            return new StringBuilder(Marshal.PtrToStringAnsi(GetClientInitiateStepNamePointer()));
        }

        public static StringBuilder GetClientInitiateStepValue()
        {
            return new StringBuilder(Marshal.PtrToStringAnsi(GetClientInitiateStepValuePointer()));
        }

        public static StringBuilder GetServerResponseNodeName()
        {
            // Used as an XPath under the reply's document element to find the server response
            // bytes.
            return new StringBuilder(Marshal.PtrToStringAnsi(GetServerResponseNodeNamePointer()));
        }

        public static StringBuilder GetServerMessageNodeName()
        {
            // Used the same way to find the server challenge bytes.
            return new StringBuilder(Marshal.PtrToStringAnsi(GetServerMessageNodeNamePointer()));
        }

        public static StringBuilder GetClientUploadStepName()
        {
            // Names the custom header that marks the upload POST.
            return new StringBuilder(Marshal.PtrToStringAnsi(GetClientUploadStepNamePointer()));
        }

        public static StringBuilder GetClientUploadStepValue()
        {
            return new StringBuilder(Marshal.PtrToStringAnsi(GetClientUploadStepValuePointer()));
        }

        public static StringBuilder GetFileNameHdr()
        {
            // Names the header whose value is the log file's name with its extension changed to
            // .zip.
            return new StringBuilder(Marshal.PtrToStringAnsi(GetFileNameHdrPointer()));
        }

        #endregion

    }
    
}
