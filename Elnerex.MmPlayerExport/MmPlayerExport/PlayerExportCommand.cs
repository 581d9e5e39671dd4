using System;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;

using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Xml;

using Elnerex.MindManager.Interop;

using Elnerex.MapPlayer.Exporter;

namespace Elnerex.MmPlayerExport
{
    public partial class PlayerExportCommand : IDisposable
    {
        private string[] _acceptedUri =
			                            {
                                            @"file:///",
				                            @"tps:/",
				                            @"tpsdt:/",
				                            @"http://",
				                            @"https://",
				                            @"mailto:",
				                            @"ftp://",
				                            @"#"
			                            };

        /// <summary>
        /// The name of the image file.
        /// </summary>
        private string _smallImageFilename = @"ExportToPlayerIcon16x16.ico";
        /// <summary>
        /// The name of the image file.
        /// </summary>
        private string _largeImageFilename = @"ExportToPlayerIcon32x32.ico";
        /// <summary>
        /// The name of the image file.
        /// </summary>
        private string _smallsendImageFileName = @"SendMindMapPlayerIcon16x16.ico";
        /// <summary>
        /// The name of the image file.
        /// </summary>
        private string _largesendImageFileName = @"SendMindMapPlayerIcon32x32.ico";
        /// <summary>
        /// The Swf Extension file.
        /// </summary>
        private string _fileExtensionSwf = "swf";
        /// <summary>
        /// The pdf Extension file.
        /// </summary>
        private string _fileExtensionPdf = "pdf";
        /// <summary>
        /// The name of the export command
        /// </summary>
        private string _internalName = "Export to elnerex player";
        /// <summary>
        /// The name of the export command found on the application menu.
        /// </summary>
        private string _internalAppMenucommandName = "Export to Elnerex Player";
        /// <summary>
        /// The name of the export command found in the send group.
        /// </summary>
        private string _internalsendCommandName = "Export Elnerex Player";
        /// <summary>
        /// Export command name used to fix any localization issues.
        /// </summary>
        private string _appmenuexportCommandName = "Export Elnerex Player menu";
        /// <summary>
        /// The MindManager Application COM object.
        /// </summary>
        private Elnerex.MindManager.Interop.Application _application;
        /// <summary>
        /// The Add-in instance.
        /// </summary>
        private AddInFramework.AddIn _addIn;
        /// <summary>
        /// The Command object.
        /// </summary>
        private Elnerex.MindManager.Interop.Command _command;

        private Elnerex.MindManager.Interop.Command _sendcommand;

        private Elnerex.MindManager.Interop.Command _exportsendmenucommand;
        private Elnerex.MindManager.Interop.Command _exportappmenucommand;

        private Elnerex.MindManager.Interop.ExportFilter _exportFilterpdf;
        private Elnerex.MindManager.Interop.ExportFilter _exportFilterswf;

        private Elnerex.MindManager.Interop.Control _exportControl;
        
        /// <summary>
        /// Gets the COM Command object for this command.
        /// </summary>
        [CLSCompliant(false)]
        public Command ComCommand
        {
            get
            {
                return _command;
            }
        }

        #region COMAPI
        /// <summary>
        /// Export this document to a Elnerex Player document.
        /// </summary>
        /// <param name="document">The MindManager document object.</param>
        /// <param name="filename">The filename to export this document to.</param>
        /// <param name="isSucceeded">If true, notifies the caller that the operation succeeded.</param>
        [CLSCompliant(false)]
        public void Execute(Document document, string filename, out bool isSucceeded, bool openOnComplete)
        {
            try
            {
                // The exporter only ever receives the rewritten XML, never document.Xml itself.
                string source = ResolveDocumentXmlforRelativeLinks(document.Xml, document.Path);
                Cursor.Current = Cursors.WaitCursor;
                // The folder holding this assembly. MindManagerPlayer.swf must sit in its sys
                // subfolder, because both the PDF and SWF branches pass it to the generator.
                string player = Directory.GetParent(System.Reflection.Assembly.GetExecutingAssembly().Location).FullName;
                // The format comes from the last three characters of the name, so "Plan.pdf" gives
                // "pdf". The match is case-sensitive, so "Plan.PDF" takes the default branch. A
                // name shorter than three characters throws ArgumentOutOfRangeException.
                switch (filename.Substring(filename.Length + 1 - 4, 3))
                {
                    case "swf":
                        DocumentGenerator.CreateSWFfromMapXml(source, filename, player + "\\sys\\MindManagerPlayer.swf");
                        break;
                    case "pdf":
                        DocumentGenerator.CreatePDFfromMapXML(source, filename, player + "\\sys\\MindManagerPlayer.swf");
                        break;
                    // An unknown extension shows a notice and then writes SWF content under the
                    // given name, keeping that extension.
                    default:
                        MessageBox.Show(MmPlayerExport.InvalidExtension, MmPlayerExport.DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        DocumentGenerator.CreateSWFfromMapXml(source, filename, player + "\\sys\\MindManagerPlayer.swf");//default
                        break;
                }
                if (openOnComplete)
                {
                    // Opens the file with the shell's default application for its extension. If
                    // none is registered, a Win32Exception follows and explorer opens it.
                    Process.Start(filename);
                }
                isSucceeded = true;
            }
            catch (Win32Exception)
            {
                // ok, we can still open the file by delegating to the default application
                // invoked by the OS.  In this case, we he default app should be a viewer and not the exporter.
                // this is enabled because we have already verified that the export completed successfully.
                // The name is quoted, so a path with spaces reaches explorer as one argument.
                Process.Start("explorer.exe", "\"" + filename + "\"");
                isSucceeded = true;
            }
            catch (Exception ex)
            {
                isSucceeded = false;
                throw ex;
            }
            finally
            {
                // The wait cursor is reset on every path, including failures.
                Cursor.Current = Cursors.Default;
            }
        }

        private string ResolveDocumentXmlforRelativeLinks(string pDocumentXml, string pDocumentPath)
        {
            XmlDocument xdoc = null;
            try
            {
                xdoc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the map XML are not
                // fetched during parsing.
                xdoc.XmlResolver = null;
                xdoc.LoadXml(pDocumentXml);

                // Set up our namespace manager for the xpath navigator
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xdoc.NameTable);
                // Prefixes must be registered before SelectNodes; an unregistered "ap" prefix
                // makes the XPath query throw.
                GetNamespaceManager(nsmgr);

                //Find all relative hyperlinks with the topic document
                XmlNodeList hyperLinklist = xdoc.SelectNodes("//ap:Hyperlink[@Absolute ='false']", nsmgr);
                //Loop through each value
                foreach (XmlNode node in hyperLinklist)
                {
                    //This extra condition is added so that we don't make a URL
                    //absolute if the URL has an attached URI like file:///, http://, etc.
                    bool hasAcceptedUri = false;

                    foreach (String uri in _acceptedUri)
                    {
                        // Each matched Hyperlink must carry a Url attribute. A prefix found
                        // anywhere in the Url counts, so "notes.txt#top" also stays relative.
                        if (node.Attributes["Url"].Value.IndexOf(uri) >= 0)
                        {
                            hasAcceptedUri = true;
                            break;
                        }
                    }

                    if (!hasAcceptedUri)
                    {
                        //if this document is saved, then the string will have a value, else empty.
                        // The document's folder and the Url are joined with a separator, e.g. folder
                        // "D:\Data" and Url "notes.txt" give "D:\Data\notes.txt". With an empty
                        // folder the Url is unchanged but still marked absolute.
                        node.Attributes["Absolute"].Value = "true";
                        node.Attributes["Url"].Value = Path.Combine(pDocumentPath, node.Attributes["Url"].Value);
                    }
                }
            }
            catch (Exception e)
            {                
                throw e; //throw the exception back to the previous catch block
            }
            //return the new document
            return xdoc.OuterXml;
        }

        /// <summary>
        /// These prefixes must match the ones used in the XPath queries, such as "ap" above.
        /// </summary>
        private static void GetNamespaceManager(XmlNamespaceManager nsmgr)
        {
            nsmgr.AddNamespace("ap", @"http://schemas.elnerex.com/MindManager/Application/2003");
            nsmgr.AddNamespace("cor", @"http://schemas.elnerex.com/MindManager/Core/2003");
            nsmgr.AddNamespace("pri", @"http://schemas.elnerex.com/MindManager/Primitive/2003");
        }
        #endregion COMAPI

        #region Private Methods

        /// <summary>
        /// An error display helper.
        /// </summary>
        /// <param name="se">The Exception to display</param>
        public void HandleError(Exception se)
        {
            MessageBoxOptions omsgOptions;
            omsgOptions = (MessageBoxOptions)(0);
            MessageBox.Show(null, se.Message, MmPlayerExport.ErrorMessageCaption, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, omsgOptions);
        }

        /// <summary>
        /// Updates the state of the command based on the state of the MindManager document.  This event is handled
        /// by MindManager automatically, and is always the first event in the chain.
        /// </summary>
        /// <param name="isEnabled">Determines whether or not the command is enabled.</param>
        /// <param name="isChecked">Determines whether or not the command should be checked.</param>
        private void OnUpdateState(ref bool isEnabled, ref bool isChecked)
        {
            // Both flags start false, so the command is disabled unless a browsable document
            // exists that has finished loading.
            isChecked = false;
            isEnabled = false;
            Document document = _application.ActiveDocument;
            if (document != null)
            {
                if (document.IsBrowsable && !document.ExternalDocument.IsLoading)
                {
                    isEnabled = true;
                }
            }
        }

        /// <summary>
        /// Export this document to a Elnerex Player document.
        /// </summary>
        /// <param name="filename">The filename to export this document to.</param>
        /// <param name="isSucceeded">If true, notifies the caller that the operation succeeded.</param>
        private void OnExport(Document document, string fileName, out bool isSucceeded)
        {
            // Exports made through this path always open the result afterwards.
            Execute(document, fileName, out isSucceeded, true);
        }

        /// <summary>
        /// Shows the export dialog's save file selection dialog.
        /// </summary>
        private void OnClick()
        {
            bool issucceeded = false;
            Elnerex.MindManager.Interop.FileDialog dlg = _application.GetFileDialog(MmFileDialogType.mmFileDialogSave);
            // Filters is 1-based. Deleting at i shifts later filters down, so i-- makes the loop
            // revisit the same index. Multi-extension filters (containing ';') are always removed.
            // Single-extension filters stay only if their description contains ExportFilterName.
            for (int i = 1; i <= dlg.Filters.Count; i++)
            {
                string s = dlg.Filters[i].Extensions;
                if (s.IndexOf(";") == -1)
                {
                    if (dlg.Filters[i].Description.IndexOf(MmPlayerExport.ExportFilterName) < 0)
                    {
                        dlg.Filters.Delete(i);
                        i--;

                    }
                }
                else
                {
                    dlg.Filters.Delete(i);
                    i--;
                }
            }

            //Use InitialFileName as the default filter is always pdf.
            dlg.Title = MmPlayerExport.ExportDialogTitle;
            // An unsaved document has an empty Path, so the hyperlink base is used as the folder
            // instead.
            String path = _application.ActiveDocument.Path;
            if (path.Length == 0)
            {
                path = _application.ActiveDocument.Properties.CurrentHyperlinkBase;
            }
            path += @"\";
            path += _application.ActiveDocument.Name;
            // E.g. folder "C:\Maps" and name "Plan" give "C:\Maps\Plan.pdf". This matches the PDF
            // default filter.
            path = Path.ChangeExtension(path, _fileExtensionPdf);
            dlg.InitialFileName = path;
            try
            {
                int result = dlg.Show();

                // Zero means the dialog was cancelled and nothing is exported.
                if (result != 0)
                {

                    // The extension of the chosen file decides the format inside Execute.
                    Execute(_application.ActiveDocument, dlg.Item, out issucceeded, true);

                }
            }
            finally
            {
                ComUtilities.Release(dlg);
                dlg = null;
            }
        }

        private void OnSendClick()
        {
            using (SendFormatSelectionDialog sd = new SendFormatSelectionDialog(_application))
            {
                if (sd.ShowDialog() == DialogResult.OK)
                {
                    // GetFileName drops any directory part. The name plus the selected format, e.g.
                    // "Plan" and "pdf", gives "Plan.pdf" in the temp location.
                    String fileName = DocumentGenerator.GetTempFilePathfromFileName(Path.GetFileName(_application.ActiveDocument.Name) + "." + sd.SelectedFormat);
                    bool isSucceeded = false;
                    // The file is not opened here because it is only attached. If Execute throws, no
                    // mail is created.
                    Execute(_application.ActiveDocument, fileName, out isSucceeded,false);
                    // Returns before the mail window appears, since the mail is built on another
                    // thread.
                    Elnerex.MmPlayerExport.Mailer.CreateOutlookEmail(fileName);
                }
            }
        }

        #endregion // Private Methods
    }
}
