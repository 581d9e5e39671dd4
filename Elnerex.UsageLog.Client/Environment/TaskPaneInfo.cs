/*
 * Holds the name of the active task pane; SetActivePane and the ActivePane setter write the same
 * property, storing the string as given, null included.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// The task pane that is showing.
    /// </summary>
    [ComVisible(true)]
    [Guid("A3D95E17-4C62-48B9-8F0A-72E6B1C4D859")]
    [ClassInterface(ClassInterfaceType.None)]
    public class TaskPaneInfo : ITaskPaneInfo
    {
        public void SetActivePane(string activePane)
        {
            ActivePane = activePane;
        }

        public string ActivePane { get; set; }
    }
}
