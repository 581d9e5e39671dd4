using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Elnerex.MmPlayerExport
{
    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [DebuggerNonUserCode()]
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal class MmPlayerExport
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal MmPlayerExport()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    ResourceManager temp = new ResourceManager("Elnerex.MmPlayerExport.MmPlayerExport", typeof(MmPlayerExport).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string DisplayName
        {
            get { return ResourceManager.GetString("DisplayName", resourceCulture); }
        }

        internal static string ErrorMessageCaption
        {
            get { return ResourceManager.GetString("ErrorMessageCaption", resourceCulture); }
        }

        internal static string ExportAppMenuCaption
        {
            get { return ResourceManager.GetString("ExportAppMenuCaption", resourceCulture); }
        }

        internal static string ExportCaption
        {
            get { return ResourceManager.GetString("ExportCaption", resourceCulture); }
        }

        internal static string ExportDialogTitle
        {
            get { return ResourceManager.GetString("ExportDialogTitle", resourceCulture); }
        }

        internal static string ExportFilterName
        {
            get { return ResourceManager.GetString("ExportFilterName", resourceCulture); }
        }

        internal static string ExportFlashSaveasString
        {
            get { return ResourceManager.GetString("ExportFlashSaveasString", resourceCulture); }
        }

        internal static string ExportShortCaption
        {
            get { return ResourceManager.GetString("ExportShortCaption", resourceCulture); }
        }

        internal static string ExportShortTooltip
        {
            get { return ResourceManager.GetString("ExportShortTooltip", resourceCulture); }
        }

        internal static string ExportTooltip
        {
            get { return ResourceManager.GetString("ExportTooltip", resourceCulture); }
        }

        internal static string InvalidExtension
        {
            get { return ResourceManager.GetString("InvalidExtension", resourceCulture); }
        }

        internal static string MapiError
        {
            get { return ResourceManager.GetString("MapiError", resourceCulture); }
        }

        internal static string MapiError0
        {
            get { return ResourceManager.GetString("MapiError0", resourceCulture); }
        }

        internal static string MapiError1
        {
            get { return ResourceManager.GetString("MapiError1", resourceCulture); }
        }

        internal static string MapiError10
        {
            get { return ResourceManager.GetString("MapiError10", resourceCulture); }
        }

        internal static string MapiError11
        {
            get { return ResourceManager.GetString("MapiError11", resourceCulture); }
        }

        internal static string MapiError12
        {
            get { return ResourceManager.GetString("MapiError12", resourceCulture); }
        }

        internal static string MapiError13
        {
            get { return ResourceManager.GetString("MapiError13", resourceCulture); }
        }

        internal static string MapiError14
        {
            get { return ResourceManager.GetString("MapiError14", resourceCulture); }
        }

        internal static string MapiError15
        {
            get { return ResourceManager.GetString("MapiError15", resourceCulture); }
        }

        internal static string MapiError16
        {
            get { return ResourceManager.GetString("MapiError16", resourceCulture); }
        }

        internal static string MapiError17
        {
            get { return ResourceManager.GetString("MapiError17", resourceCulture); }
        }

        internal static string MapiError18
        {
            get { return ResourceManager.GetString("MapiError18", resourceCulture); }
        }

        internal static string MapiError19
        {
            get { return ResourceManager.GetString("MapiError19", resourceCulture); }
        }

        internal static string MapiError2
        {
            get { return ResourceManager.GetString("MapiError2", resourceCulture); }
        }

        internal static string MapiError20
        {
            get { return ResourceManager.GetString("MapiError20", resourceCulture); }
        }

        internal static string MapiError21
        {
            get { return ResourceManager.GetString("MapiError21", resourceCulture); }
        }

        internal static string MapiError22
        {
            get { return ResourceManager.GetString("MapiError22", resourceCulture); }
        }

        internal static string MapiError23
        {
            get { return ResourceManager.GetString("MapiError23", resourceCulture); }
        }

        internal static string MapiError24
        {
            get { return ResourceManager.GetString("MapiError24", resourceCulture); }
        }

        internal static string MapiError25
        {
            get { return ResourceManager.GetString("MapiError25", resourceCulture); }
        }

        internal static string MapiError26
        {
            get { return ResourceManager.GetString("MapiError26", resourceCulture); }
        }

        internal static string MapiError3
        {
            get { return ResourceManager.GetString("MapiError3", resourceCulture); }
        }

        internal static string MapiError4
        {
            get { return ResourceManager.GetString("MapiError4", resourceCulture); }
        }

        internal static string MapiError5
        {
            get { return ResourceManager.GetString("MapiError5", resourceCulture); }
        }

        internal static string MapiError6
        {
            get { return ResourceManager.GetString("MapiError6", resourceCulture); }
        }

        internal static string MapiError7
        {
            get { return ResourceManager.GetString("MapiError7", resourceCulture); }
        }

        internal static string MapiError8
        {
            get { return ResourceManager.GetString("MapiError8", resourceCulture); }
        }

        internal static string MapiError9
        {
            get { return ResourceManager.GetString("MapiError9", resourceCulture); }
        }

        internal static string MAPIErrorString
        {
            get { return ResourceManager.GetString("MAPIErrorString", resourceCulture); }
        }

        internal static string MessagBody
        {
            get { return ResourceManager.GetString("MessagBody", resourceCulture); }
        }

        internal static string MmExportCommandCaption
        {
            get { return ResourceManager.GetString("MmExportCommandCaption", resourceCulture); }
        }

        internal static string SendCommandCaption
        {
            get { return ResourceManager.GetString("SendCommandCaption", resourceCulture); }
        }

        internal static string SendCommandToolTip
        {
            get { return ResourceManager.GetString("SendCommandToolTip", resourceCulture); }
        }
    }
}
