using System;
using System.Globalization;
using System.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Extensibility;
using System.Windows.Forms;
using Elnerex.MindManager.Interop;

namespace Elnerex.AddInFramework
{
    /// <summary>
    /// An abstract base class for COM add-ins.
    /// 
    /// To create a COM add-in, subclass AddIn providing concrete implementations
    /// of OnCreateCommands and OnDeleteCommands. Also, implement the DisplayName
    /// property.
    /// </summary>
    public abstract class AddIn : IDTExtensibility2
    {
        public AddIn()
        {
        }

        #region Public API

        /// <summary>
        /// Gets the instance of the MindManager COM application object.
        /// 
        /// Valid after the add-in has been connected.
        /// </summary>
        public Elnerex.MindManager.Interop.Application Application
        {
            get
            {
                return _application;
            }
        }

        /// <summary>
        /// Gets the ProgramID of the add-in assembly.
        ///
        /// This value is expected to be defined on the containing class, for example:
        ///
        /// <code>
        /// [ComVisible(true),
        /// ProgIdAttribute("Elnerex.MmPlayerExport.PlayerExportAddIn")]
        /// public class PlayerExportAddIn : AddIn
        /// {
        ///     // ...
        /// }
        /// </code>
        /// 
        /// </summary>
        public string ProgramId
        {
            get
            {
                // The concrete class must carry a ProgIdAttribute for this to work.
                AttributeCollection attributes = TypeDescriptor.GetAttributes(this.GetType());
                ProgIdAttribute progId = (ProgIdAttribute)attributes[typeof(ProgIdAttribute)];

                //Get the ProgIdAttribute for the class 
                //This uses the reflection API as attributes are referenced by the assembly using the System.ComponentModel.TypeDescriptor.GetAttributes() method.

                string result = progId.Value;
                // Drops the last dotted segment, so "Elnerex.MmPlayerExport.1" becomes
                // "Elnerex.MmPlayerExport". With no dot, or a dot only at index 0, the full value
                // is returned.
                int lastdot = result.LastIndexOf('.');
                if (lastdot > 0)
                {
                    result = result.Substring(0, lastdot);
                }

                return result;
            }
        }

        #endregion // Public API


        /// <summary>
        /// Each action (for example toolbar button) must implement this method to create the MindManager COM Commands object.
        /// </summary>
        public abstract void OnCreateCommands();

        /// <summary>
        /// Each action must implement this method to delete commands.
        /// </summary>
        public abstract void OnDeleteCommands();

        /// <summary>
        /// Each add-in must implement this property to provide a human-readable name.
        /// </summary>
        public abstract string DisplayName
        {
            get;
        }


        /// <summary>
        /// A helper function to wrap message display.
        /// </summary>
        /// <param name="se">The exception to display</param>
        public void HandleError(Exception se)
        {
            MessageBoxOptions omsgOptions;
            // Zero selects no extra message box options.
            omsgOptions = (MessageBoxOptions)(0);
            MessageBox.Show(null, se.Message, this.DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, omsgOptions);
        }



        #region IDTExtensibility2 Implementation

        /// <summary>
        /// Releases COM references and calls OnDeleteCommands.
        /// </summary>
        /// <param name="disconnectMode">The reason the add-in should remove its actions.</param>
        /// <param name="custom"></param>
        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
            try
            {
                // Commands are removed while _application is still set, so subclasses can use
                // Application during cleanup.
                OnDeleteCommands();
                ComUtilities.Release(_application);
                _application = null;
            }
            catch (Exception se)
            {
                // Failures are shown to the user rather than propagated to the host.
                HandleError(se);
            }
        }

        /// <summary>
        /// Called when an add-in is connected. Sets references and calls OnCreateCommands.
        /// </summary>
        /// <param name="application">The MindManager Application object.</param>
        /// <param name="connectMode">Unused parameter.</param>
        /// <param name="addInInst">The AddIn object.</param>
        /// <param name="custom">Unused parameter.</param>
        public void OnConnection(
            object application,
            ext_ConnectMode connectMode,
            object addInInst,
            ref Array custom)
        {
            try
            {
                // If the host object is not a MindManager Application, the cast throws and the
                // error is shown instead.
                _application = (Elnerex.MindManager.Interop.Application)application;

                // Set the necessary thread's CurrentUICulture property.
                //
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(_application.MindManagerLanguage);

                // Runs after the UI culture is set. Resource lookups with a null Culture then
                // return strings in the host's language.
                OnCreateCommands();
            }
            catch (Exception se)
            {
                HandleError(se);
            }
        }

        /// <summary>
        /// Required by IDTExtensibility2; this add-in does no work here.
        /// </summary>
        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnStartupComplete(ref Array custom)
        {
        }

        public void OnBeginShutdown(ref Array custom)
        {
        }
        #endregion // IDTExtensibility2 Implementation

        #region Private Fields
        /// <summary>
        /// Null before OnConnection and after OnDisconnection.
        /// </summary>
        private Elnerex.MindManager.Interop.Application _application;
        #endregion Private Fields
    }
}
