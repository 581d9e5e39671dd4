using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Common
{
    /// <summary>
    /// Where a command was started from.
    /// </summary>
    public enum CommandContextUI
    {
        Unknown, Ribbon, QuickAccessToolbar, ApplicationMenu, ContextMenu, TaskPane
    };

    /// <summary>
    /// The kinds of event that ILogger.LogEvent records.
    /// </summary>
    public enum EventType
    {
        Unknown, CommandStarted, CommandCompleted, CommandCancelled, CommandFailed
    };

    /// <summary>
    /// A command as ILogger.LogCommandEvent takes it.
    /// </summary>
    [ComVisible(true)]
    public class CommandInfo
    {
        public string CommandID { get; set; }
        public string CommandName { get; set; }
        public string SourceID { get; set; }
        public string SourceDesc { get; set; }
        public CommandContextUI ContextUI { get; set; }
        public string RibbonTabID { get; set; }
        public string RibbonTabURI { get; set; }
        public bool KeyBoardUsed { get; set; }
    }
}
