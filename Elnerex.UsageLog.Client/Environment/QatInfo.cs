/*
 * Holds a quick access toolbar's commands as strings for COM clients, which reach it only through
 * its interfaces because no class interface is generated.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// The commands on a quick access toolbar.
    /// </summary>
    [ComVisible(true)]
    [Guid("2F0C6A51-8C35-4B0E-9E4D-6A1D2B7C9E31")]
    [ClassInterface(ClassInterfaceType.None)]
    public class QatInfo : IQatInfo
    {
        public void SetContents(string[] contents)
        {
            // Keeps the caller's array itself, not a copy, so later changes to that array show in
            // Contents.
            Contents = contents;
        }

        public string[] Contents { get; set; }
    }
}
