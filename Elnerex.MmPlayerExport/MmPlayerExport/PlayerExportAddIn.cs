using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;


using Elnerex.MindManager.Interop;
using Extensibility;

namespace Elnerex.MmPlayerExport
{
    /// <summary>
    /// The Export To Elnerex Player Plugin.
    /// </summary>
    [ComVisible(true),
    CLSCompliant(false),
    Guid("55C3B5B3-E5DA-4213-937D-4C9BA84D6120"),
    ProgIdAttribute("Elnerex.MmPlayerExport.1")]
    public class PlayerExportAddIn : AddInFramework.AddIn
    {
        /// <summary>
        /// Caches the Command object.
        /// </summary>
        private Elnerex.MindManager.Interop.Control _control;

        /// <summary>
        /// Caches the command object.
        /// </summary>
        private PlayerExportCommand _exportCommand;

        public PlayerExportAddIn()
            : base()
        {
        }

        /// <summary>
        /// Must match the host's URI for its general export group, or the lookup below finds no
        /// group.
        /// </summary>
        private static string __ribbonGroupUri = "http://www.elnerex.com/MindManager/Ribbon/2007/GeneralExportGroup";

        /// <summary>
        /// Creates commands for this add-in.
        /// </summary>
        public override void OnCreateCommands()
        {
            // create the command and add it to the apps' commandbars
            //
            _exportCommand = new PlayerExportCommand(this);

            RibbonTab exportRibbonTab = Application.Ribbon.Tabs.FindRibbonTab(MmRibbonTab.mmRibbonTabExport);

            RibbonGroup exportRibbonGroup = exportRibbonTab.Groups.FindRibbonGroupByUri(__ribbonGroupUri);

            // The button is placed in the general export group on the host's Export tab.
            _control = exportRibbonGroup.GroupControls.AddButton(_exportCommand.ComCommand, 1);
        }

        /// <summary>
        /// Removes commands associated with this add-in.
        /// </summary>
        public override void OnDeleteCommands()
        {
            // The button is deleted and released before the command it was created from is
            // disposed.
            _control.Delete();
            ComUtilities.Release(_control);
            _control = null;
            // This assumes OnCreateCommands succeeded. Otherwise _control is null, and the
            // resulting exception is caught and shown by OnDisconnection.
            _exportCommand.Dispose();
        }

        #region Public API

        /// <summary>
        /// The user viewable name of this add-in.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                // Base HandleError uses this as the message box caption.
                return MmPlayerExport.DisplayName;
            }
        }

        #endregion // Public API
    }
}
