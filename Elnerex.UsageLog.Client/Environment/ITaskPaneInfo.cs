/*
 * COM interface carrying the active pane's name, set through SetActivePane or the property, and
 * logged as plain text.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    [Guid("F14E11BB-E950-4de7-B61B-2F36413C8549")]  
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITaskPaneInfo
    {
        void SetActivePane(string activePane);
        string ActivePane { get; set; }
    }
}
