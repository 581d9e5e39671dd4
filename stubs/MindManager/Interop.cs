// Stand-in for the map editor's COM interop assembly, Elnerex.MindManager.Interop: only the
// members that the Player export add-in calls, behaving as a plain host. Members marked "Host
// side" are not called by the add-in: with them the stand-in host (Program.cs) and the tests
// play the host's and the user's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Elnerex.MindManager.Interop
{
    public enum MmRibbonTab { mmRibbonTabExport }

    public enum MmFileDialogType { mmFileDialogSave }

    public delegate void ClickEventHandler();

    public delegate void UpdateStateEventHandler(ref bool isEnabled, ref bool isChecked);

    public delegate void ExportEventHandler(Document document, string fileName, out bool isSucceeded);

    public class Application
    {
        /// <summary>
        /// Host side: the URI of the general export group on the Export tab.
        /// </summary>
        public const string GeneralExportGroupUri = "http://www.elnerex.com/MindManager/Ribbon/2007/GeneralExportGroup";

        private readonly Commands _commands = new Commands();
        private readonly ExportFilters _exportFilters = new ExportFilters();
        private readonly Ribbon _ribbon = new Ribbon();

        public string MindManagerLanguage { get { return CultureInfo.CurrentUICulture.Name; } }

        public Commands Commands { get { return _commands; } }

        /// <summary>
        /// The export list: the formats offered by the save dialog after the host's own.
        /// </summary>
        public ExportFilters ExportFilters { get { return _exportFilters; } }

        public Ribbon Ribbon { get { return _ribbon; } }

        /// <summary>
        /// The active document, or null when none is open (settable host side).
        /// </summary>
        public Document ActiveDocument { get; set; }

        /// <summary>
        /// Host side: the user's answer to file dialogs: cancel, or else accept the offered name.
        /// </summary>
        public bool CancelFileDialogs { get; set; }

        /// <summary>
        /// Host side: opens a map's XML file as the active document.
        /// </summary>
        public Document Open(string xmlFile)
        {
            ActiveDocument = new Document(xmlFile);
            return ActiveDocument;
        }

        /// <summary>
        /// A save dialog offering the host's own format, then every filter of the export list.
        /// </summary>
        public FileDialog GetFileDialog(MmFileDialogType type)
        {
            FileDialog dialog = new FileDialog(CancelFileDialogs);
            dialog.Filters.Items.Add(new FileDialogFilter("Map XML", "*.xml"));
            foreach (ExportFilter filter in _exportFilters)
            {
                dialog.Filters.Items.Add(new FileDialogFilter(filter.Description, "*." + filter.Extension));
            }
            return dialog;
        }

        public void ShowHelp(int topic)
        {
            Console.WriteLine("Help: topic " + topic);
        }
    }

    /// <summary>
    /// A 1-based collection, as the host's collections are.
    /// </summary>
    public class MmCollection<T> : IEnumerable<T>
    {
        internal readonly List<T> Items = new List<T>();

        public int Count { get { return Items.Count; } }

        public T this[int index] { get { return Items[index - 1]; } }

        public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return Items.GetEnumerator(); }
    }

    public class Commands : MmCollection<Command>
    {
        /// <summary>
        /// Registers a command; its icons are loaded from the given .ico files.
        /// </summary>
        public Command Add(string name, string caption, string toolTip, string smallImagePath, string largeImagePath)
        {
            Command command = new Command(this, name, caption, toolTip, new Icon(smallImagePath), new Icon(largeImagePath));
            Items.Add(command);
            return command;
        }
    }

    public class Command
    {
        private readonly Commands _owner;

        internal Command(Commands owner, string name, string caption, string toolTip, Icon smallImage, Icon largeImage)
        {
            _owner = owner;
            Name = name;
            Caption = caption;
            ToolTip = toolTip;
            SmallImage = smallImage;
            LargeImage = largeImage;
        }

        public event ClickEventHandler Click;

        public event UpdateStateEventHandler UpdateState;

        public string Name { get; private set; }

        public string Caption { get; private set; }

        public string ToolTip { get; private set; }

        public Icon SmallImage { get; private set; }

        public Icon LargeImage { get; private set; }

        /// <summary>
        /// Host side: whether the command is enabled, as its UpdateState handlers tell.
        /// </summary>
        public bool Enabled
        {
            get
            {
                bool isEnabled = true, isChecked = false;
                if (UpdateState != null)
                {
                    UpdateState(ref isEnabled, ref isChecked);
                }
                return isEnabled;
            }
        }

        /// <summary>
        /// Host side: the user clicks the command; a disabled command does nothing.
        /// </summary>
        public void Execute()
        {
            if (Enabled && Click != null)
            {
                Click();
            }
        }

        public void Delete()
        {
            _owner.Items.Remove(this);
        }
    }

    public class Ribbon
    {
        private readonly RibbonTabs _tabs = new RibbonTabs();
        private readonly Controls _applicationMenu = new Controls();

        public Ribbon()
        {
            RibbonTab export = new RibbonTab(MmRibbonTab.mmRibbonTabExport);
            export.Groups.Items.Add(new RibbonGroup(Application.GeneralExportGroupUri));
            _tabs.Items.Add(export);
        }

        public RibbonTabs Tabs { get { return _tabs; } }

        public Controls ApplicationMenu { get { return _applicationMenu; } }
    }

    public class RibbonTabs : MmCollection<RibbonTab>
    {
        public RibbonTab FindRibbonTab(MmRibbonTab tab)
        {
            return Items.FirstOrDefault(t => t.Tab == tab);
        }
    }

    public class RibbonTab
    {
        private readonly RibbonGroups _groups = new RibbonGroups();

        internal RibbonTab(MmRibbonTab tab)
        {
            Tab = tab;
        }

        public MmRibbonTab Tab { get; private set; }

        public RibbonGroups Groups { get { return _groups; } }
    }

    public class RibbonGroups : MmCollection<RibbonGroup>
    {
        public RibbonGroup FindRibbonGroupByUri(string uri)
        {
            return Items.FirstOrDefault(g => g.Uri == uri);
        }
    }

    public class RibbonGroup
    {
        private readonly Controls _groupControls = new Controls();

        internal RibbonGroup(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; private set; }

        public Controls GroupControls { get { return _groupControls; } }
    }

    public class Controls : MmCollection<Control>
    {
        /// <summary>
        /// Adds a button for the command at the 1-based position (or last).
        /// </summary>
        public Control AddButton(Command command, int position)
        {
            Control control = new Control(this, command);
            Items.Insert(Math.Min(Math.Max(position - 1, 0), Items.Count), control);
            return control;
        }
    }

    public class Control
    {
        private readonly Controls _owner;

        internal Control(Controls owner, Command command)
        {
            _owner = owner;
            Command = command;
        }

        public Command Command { get; private set; }

        public void Delete()
        {
            _owner.Items.Remove(this);
        }
    }

    public class ExportFilters : MmCollection<ExportFilter>
    {
        public ExportFilter Add(string description, string extension)
        {
            ExportFilter filter = new ExportFilter(this, description, extension);
            Items.Add(filter);
            return filter;
        }
    }

    public class ExportFilter
    {
        private readonly ExportFilters _owner;

        internal ExportFilter(ExportFilters owner, string description, string extension)
        {
            _owner = owner;
            Description = description;
            Extension = extension;
        }

        public event ExportEventHandler Export;

        public string Description { get; private set; }

        public string Extension { get; private set; }

        /// <summary>
        /// Host side: exports the document to the file through this filter.
        /// </summary>
        public bool ExportDocument(Document document, string fileName)
        {
            bool isSucceeded = false;
            if (Export != null)
            {
                Export(document, fileName, out isSucceeded);
            }
            return isSucceeded;
        }

        public void Delete()
        {
            _owner.Items.Remove(this);
        }
    }

    public class FileDialog
    {
        private readonly bool _cancel;
        private readonly FileDialogFilters _filters = new FileDialogFilters();

        internal FileDialog(bool cancel)
        {
            _cancel = cancel;
            Item = "";
        }

        public FileDialogFilters Filters { get { return _filters; } }

        public string Title { get; set; }

        public string InitialFileName { get; set; }

        /// <summary>
        /// The chosen file, after Show.
        /// </summary>
        public string Item { get; private set; }

        /// <summary>
        /// Shows the dialog on the console; the user accepts the offered name (1) or cancels (0).
        /// </summary>
        public int Show()
        {
            Console.WriteLine("{0}: {1} [{2}] {3}", Title, InitialFileName,
                string.Join(", ", _filters.Items.Select(f => f.Description + " (" + f.Extensions + ")")),
                _cancel ? "cancelled" : "accepted");
            if (_cancel)
            {
                return 0;
            }
            Item = InitialFileName;
            return 1;
        }
    }

    public class FileDialogFilters : MmCollection<FileDialogFilter>
    {
        public void Delete(int index)
        {
            Items.RemoveAt(index - 1);
        }
    }

    public class FileDialogFilter
    {
        internal FileDialogFilter(string description, string extensions)
        {
            Description = description;
            Extensions = extensions;
        }

        public string Description { get; private set; }

        public string Extensions { get; private set; }
    }

    public class Document
    {
        /// <summary>
        /// Opens a map's XML file: a browsable document, loaded.
        /// </summary>
        internal Document(string xmlFile)
        {
            Xml = File.ReadAllText(xmlFile);
            Name = System.IO.Path.GetFileNameWithoutExtension(xmlFile);
            Path = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(xmlFile));
            IsBrowsable = true;
            ExternalDocument = new ExternalDocument();
            Properties = new DocumentProperties { CurrentHyperlinkBase = Path };
        }

        public string Xml { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// The folder of the map file.
        /// </summary>
        public string Path { get; private set; }

        public bool IsBrowsable { get; set; }

        public ExternalDocument ExternalDocument { get; private set; }

        public DocumentProperties Properties { get; private set; }
    }

    public class ExternalDocument
    {
        public bool IsLoading { get; set; }
    }

    public class DocumentProperties
    {
        public string CurrentHyperlinkBase { get; set; }
    }
}
