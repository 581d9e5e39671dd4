// Stand-in for the map editor as a host program: it opens a map's XML file, creates the add-in
// from its assembly and connects it, lists what the add-in registered, plays the user's part
// for one action, then disconnects the add-in and lists again.
using System;
using System.Linq;
using System.Reflection;
using Elnerex.MindManager.Interop;
using Extensibility;

namespace Elnerex.MindManager
{
    internal static class Program
    {
        /// <summary>
        /// The command that the Player export add-in puts in the send group.
        /// </summary>
        private const string SendCommandName = "Export Elnerex Player";

        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 3 || (args[2] == "export" && args.Length < 5))
            {
                Console.Error.WriteLine("usage: MindManager.exe ADDIN.dll MAP.xml click|cancel|send|export EXTENSION FILE|list");
                return 2;
            }
            Application application = new Application();
            application.Open(args[1]);
            Type type = Assembly.LoadFrom(args[0]).GetExportedTypes()
                .First(t => !t.IsAbstract && typeof(IDTExtensibility2).IsAssignableFrom(t));
            IDTExtensibility2 addIn = (IDTExtensibility2)Activator.CreateInstance(type);
            Array custom = new object[0];
            // Only OnConnection and OnDisconnection reach the add-in here. This stub never calls
            // OnStartupComplete or OnBeginShutdown, which an IDTExtensibility2 host normally calls
            // after startup loading and before shutdown.
            addIn.OnConnection(application, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
            List(application);

            switch (args[2])
            {
                case "cancel":
                    application.CancelFileDialogs = true;
                    goto case "click";
                case "click":
                    RibbonGroup group = application.Ribbon.Tabs.FindRibbonTab(MmRibbonTab.mmRibbonTabExport)
                        .Groups.FindRibbonGroupByUri(Application.GeneralExportGroupUri);
                    group.GroupControls[1].Command.Execute();
                    break;
                case "send":
                    application.Commands.First(c => c.Name == SendCommandName).Execute();
                    break;
                case "export":
                    ExportFilter filter = application.ExportFilters.First(f => f.Extension == args[3]);
                    bool isSucceeded = filter.ExportDocument(application.ActiveDocument, args[4]);
                    Console.WriteLine("Export through " + filter.Description + ": " + (isSucceeded ? "succeeded" : "failed"));
                    break;
            }

            addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            List(application);
            return 0;
        }

        private static void List(Application application)
        {
            Console.WriteLine("Commands: " + application.Commands.Count);
            foreach (Command command in application.Commands)
            {
                Console.WriteLine("  {0}: \"{1}\", \"{2}\", icons {3}x{3} and {4}x{4}", command.Name, command.Caption,
                    command.ToolTip, command.SmallImage.Width, command.LargeImage.Width);
            }
            RibbonGroup group = application.Ribbon.Tabs.FindRibbonTab(MmRibbonTab.mmRibbonTabExport)
                .Groups.FindRibbonGroupByUri(Application.GeneralExportGroupUri);
            Console.WriteLine("Export tab, general export group: " + string.Join(", ", group.GroupControls.Select(c => c.Command.Caption)));
            Console.WriteLine("Application menu: " + string.Join(", ", application.Ribbon.ApplicationMenu.Select(c => c.Command.Caption)));
            Console.WriteLine("Export list: " + string.Join(", ", application.ExportFilters.Select(f => f.Description + " (*." + f.Extension + ")")));
        }
    }
}
