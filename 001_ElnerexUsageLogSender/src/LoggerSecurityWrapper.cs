using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Sender
{
    public static class  LoggerSecurityWrapper
    {
        #region Handshake wrapper methods

        /// <summary>
        /// The entry points are C++ decorated names and must match the exports of
        /// LoggerSecurity.dll exactly.
        /// </summary>
        [DllImport("LoggerSecurity.dll", EntryPoint = "?GetClientChallengeMessage@CmjHandShake@@SAXPAE0@Z", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public extern static void GetClientChallengeMessage([MarshalAs(UnmanagedType.LPStr)] StringBuilder orignalMessage, byte[] encryptedMessage);

        /// <summary>
        /// The SizeConst values 39 and 88 must stay equal to MESSAGE_SIZE and ENCMESSAGE_SIZE in
        /// Sender.
        /// </summary>
        [DllImport("LoggerSecurity.dll", EntryPoint = "?ClientProcessServerResponse@CmjHandShake@@SA_NPAE000@Z", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public extern static Boolean ClientProcessServerResponse([MarshalAs(UnmanagedType.LPStr)] StringBuilder orignalMessage, [MarshalAs(UnmanagedType.LPArray,SizeConst=39)] byte[] serverResponseMessage, [MarshalAs(UnmanagedType.LPArray,SizeConst=88)] byte[] serverChallengeMessage, [MarshalAs(UnmanagedType.LPArray, SizeConst = 39)] byte[] clientResponseMessage);

        /// <summary>
        /// These functions return a native char pointer that is marshalled as an ANSI string into a
        /// new StringBuilder.
        /// </summary>
        [DllImport("LoggerSecurity.dll", EntryPoint = "?GetClientChallengeMsgName@CmjHandShake@@SAPADXZ", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public extern static StringBuilder GetClientChallengeMsgName();

        [DllImport("LoggerSecurity.dll", EntryPoint = "?GetClientInitiateStepName@CmjHandShake@@SAPADXZ", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public extern static StringBuilder GetClientInitiateStepName();

        [DllImport("LoggerSecurity.dll", EntryPoint = "?GetClientInitiateStepValue@CmjHandShake@@SAPADXZ", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public extern static StringBuilder GetClientInitiateStepValue();

        [DllImport("LoggerSecurity.dll" ,EntryPoint = "?GetServerResponseNodeName@CmjHandShake@@SAPADXZ",ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public extern static StringBuilder GetServerResponseNodeName();

        [DllImport("LoggerSecurity.dll" ,EntryPoint = "?GetServerMessageNodeName@CmjHandShake@@SAPADXZ",ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public extern static StringBuilder GetServerMessageNodeName();

        [DllImport("LoggerSecurity.dll", EntryPoint = "?GetClientUploadStepName@CmjHandShake@@SAPADXZ", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public extern static StringBuilder GetClientUploadStepName();

        [DllImport("LoggerSecurity.dll", EntryPoint = "?GetClientUploadStepValue@CmjHandShake@@SAPADXZ", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public extern static StringBuilder GetClientUploadStepValue();

        [DllImport("LoggerSecurity.dll", EntryPoint = "?GetFileNameHdr@CmjHandShake@@SAPADXZ", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public extern static StringBuilder GetFileNameHdr();

        #endregion

    }
    
}
