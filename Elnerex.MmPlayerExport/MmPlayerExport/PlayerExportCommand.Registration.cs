/*
 * Wires the add-in's commands, application menu button and export filters into the host, and
 * removes them again. The constructor adds four commands: two export commands that share
 * Command_Click and two send commands that share SendCommand_Click. It also adds one application
 * menu button for the menu export command and a PDF and a SWF filter. Each event handler wraps
 * OnClick, OnSendClick, OnUpdateState or OnExport and passes any exception to HandleError instead
 * of letting it reach the host. Dispose removes the button first, then the commands and filters,
 * and drops the references.
 */
using System;

using Elnerex.MindManager.Interop;

namespace Elnerex.MmPlayerExport
{
    public partial class PlayerExportCommand
    {
        /// <summary>
        /// Registers the export and send commands, the application menu's export button and the
        /// PDF and SWF export filters with the add-in's host application.
        /// </summary>
        /// <param name="addIn">The connected add-in.</param>
        public PlayerExportCommand(AddInFramework.AddIn addIn)
        {
            _addIn = addIn;
            // The application is stored before any AddCommand call, which registers through it.
            _application = addIn.Application;

            _command = AddCommand(_internalName, MmPlayerExport.ExportCaption, MmPlayerExport.ExportTooltip, _smallImageFilename, _largeImageFilename, Command_Click);
            _exportappmenucommand = AddCommand(_internalAppMenucommandName, MmPlayerExport.ExportAppMenuCaption, MmPlayerExport.ExportShortTooltip, _smallImageFilename, _largeImageFilename, Command_Click);
            _sendcommand = AddCommand(_internalsendCommandName, MmPlayerExport.SendCommandCaption, MmPlayerExport.SendCommandToolTip, _smallsendImageFileName, _largesendImageFileName, SendCommand_Click);
            _exportsendmenucommand = AddCommand(_appmenuexportCommandName, MmPlayerExport.MmExportCommandCaption, MmPlayerExport.SendCommandToolTip, _smallsendImageFileName, _largesendImageFileName, SendCommand_Click);
            // The menu export command is the one given a button in the application menu, at
            // position 1.
            _exportControl = _application.Ribbon.ApplicationMenu.AddButton(_exportappmenucommand, 1);

            // The PDF filter is added before the SWF filter, the order the host then lists them
            // in.
            _exportFilterpdf = AddExportFilter(MmPlayerExport.ExportFilterName, _fileExtensionPdf);
            _exportFilterswf = AddExportFilter(MmPlayerExport.ExportFlashSaveasString, _fileExtensionSwf);
        }

        /// <summary>
        /// Removes the button, the commands and the export filters from the host and releases them.
        /// </summary>
        public void Dispose()
        {
            // The button is deleted first, while the command it was made from still exists.
            _exportControl.Delete();
            ComUtilities.Release(_exportControl);
            _exportControl = null;

            RemoveCommand(_command, Command_Click);
            RemoveCommand(_exportappmenucommand, Command_Click);
            RemoveCommand(_sendcommand, SendCommand_Click);
            RemoveCommand(_exportsendmenucommand, SendCommand_Click);
            _command = _exportappmenucommand = _sendcommand = _exportsendmenucommand = null;

            RemoveExportFilter(_exportFilterpdf);
            RemoveExportFilter(_exportFilterswf);
            _exportFilterpdf = _exportFilterswf = null;

            _application = null;
            _addIn = null;
        }

        #region Registration

        /// <summary>
        /// Every command gets the shared Command_UpdateState handler, so all of them are enabled or
        /// disabled together; the same click handler must later be passed to RemoveCommand to
        /// detach it.
        /// </summary>
        private Command AddCommand(string name, string caption, string toolTip, string smallImage, string largeImage, ClickEventHandler click)
        {
            Command command = _application.Commands.Add(name, caption, toolTip, AddInUtilities.ImagePath(smallImage), AddInUtilities.ImagePath(largeImage));
            command.Click += click;
            command.UpdateState += Command_UpdateState;
            return command;
        }

        private void RemoveCommand(Command command, ClickEventHandler click)
        {
            // Handlers are detached before Delete and Release, so no event reaches this object for
            // a command being removed.
            command.Click -= click;
            command.UpdateState -= Command_UpdateState;
            command.Delete();
            ComUtilities.Release(command);
        }

        /// <summary>
        /// Every filter shares ExportFilter_Export, which is given the document and file name but
        /// not the filter, so the format has to come from the file name.
        /// </summary>
        private ExportFilter AddExportFilter(string description, string extension)
        {
            ExportFilter filter = _application.ExportFilters.Add(description, extension);
            filter.Export += ExportFilter_Export;
            return filter;
        }

        private void RemoveExportFilter(ExportFilter filter)
        {
            filter.Export -= ExportFilter_Export;
            filter.Delete();
            ComUtilities.Release(filter);
        }

        #endregion // Registration

        #region Event Handlers

        private void Command_Click()
        {
            // Exceptions are caught here, so a failing click is reported through HandleError
            // instead of being raised into the host's event call.
            try
            {
                OnClick();
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        private void SendCommand_Click()
        {
            try
            {
                OnSendClick();
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        private void Command_UpdateState(ref bool isEnabled, ref bool isChecked)
        {
            try
            {
                // The ref values are passed straight through, so whatever OnUpdateState set before
                // an exception is what the host gets.
                OnUpdateState(ref isEnabled, ref isChecked);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        private void ExportFilter_Export(Document document, string fileName, out bool isSucceeded)
        {
            // The out flag is set to false first because it must be assigned on every path, so an
            // exception reports the export as failed.
            isSucceeded = false;
            try
            {
                OnExport(document, fileName, out isSucceeded);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        #endregion // Event Handlers
    }
}
