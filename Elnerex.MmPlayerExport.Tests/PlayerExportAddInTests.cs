/*
 * Each test starts from a copy of Plan.xml under a random name in a new temp folder, opened in the
 * interop Application with the add-in connected at startup. A WinForms timer records the caption
 * of each visible form and closes it, except the format dialog, which goes to the _answer
 * delegate. The tests cover registration and removal, export through the command and the filters,
 * choosing the format by extension, opening an export through explorer found on PATH, the enabling
 * rules, and the send flow that writes to the system temp folder. Teardown disconnects if the
 * add-in is still connected, stops the timer and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Elnerex.MindManager.Interop;
using Extensibility;
using NUnit.Framework;

namespace Elnerex.MmPlayerExport.Tests
{
    /// <summary>
    /// Drives the add-in connected to the stand-in host, on a map with a relative hyperlink and a
    /// URL. The add-in's message boxes and its format dialog are modal: while a test runs, a
    /// timer notes the caption of each window that shows, and closes it, or lets the test answer
    /// the format dialog as the user would.
    /// </summary>
    [TestFixture]
    public class PlayerExportAddInTests
    {
        private string _folder;
        private string _name;
        private string _map;
        private Elnerex.MindManager.Interop.Application _app;
        private PlayerExportAddIn _addIn;
        private Timer _timer;
        private List<string> _windows;
        private Action<Form> _answer;

        [SetUp]
        public void Connect()
        {
            _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The name takes eight characters of the folder's GUID, such as "Plan0f8fad5b", so
            // files the send tests write to the shared temp folder differ between runs.
            _name = "Plan" + Path.GetFileName(_folder).Substring(0, 8);
            // The map is named after _name, so exports of it are expected as _name.pdf and
            // _name.swf.
            _map = Path.Combine(_folder, _name + ".xml");
            Directory.CreateDirectory(_folder);
            // Plan.xml must be in the test directory; the copy is what the tests open and export.
            File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "Plan.xml"), _map);

            _windows = new List<string>();
            // By default the format dialog is closed like any other window; send tests replace
            // this to pick a format or cancel.
            _answer = form => form.Close();
            _timer = new Timer { Interval = 100 };
            // A WinForms timer ticks through the message loop, so it still runs while a modal
            // dialog pumps messages. The forms are copied to a list first because closing a form
            // changes OpenForms.
            _timer.Tick += delegate
            {
                foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                {
                    _windows.Add(form.Text);
                    // Only the format dialog goes to _answer; every other visible form is recorded
                    // and closed.
                    if (form is SendFormatSelectionDialog)
                        _answer(form);
                    else
                        form.Close();
                }
            };
            _timer.Start();

            _app = new Elnerex.MindManager.Interop.Application();
            _app.Open(_map);
            _addIn = new PlayerExportAddIn();
            Array custom = new object[0];
            _addIn.OnConnection(_app, ext_ConnectMode.ext_cm_Startup, _addIn, ref custom);
        }

        [TearDown]
        public void CleanUp()
        {
            // Disconnection runs only while the add-in still has an Application, so a test that
            // disconnected itself is not disconnected a second time.
            if (_addIn.Application != null)
                Disconnect();
            _timer.Dispose();
            // The recursive delete removes the copied map together with any exports written beside
            // it.
            Directory.Delete(_folder, true);
        }

        private void Disconnect()
        {
            Array custom = new object[0];
            _addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        }

        private Controls ExportGroup()
        {
            // The add-in's controls are found under the general export group of the Export ribbon
            // tab.
            return _app.Ribbon.Tabs.FindRibbonTab(MmRibbonTab.mmRibbonTabExport)
                .Groups.FindRibbonGroupByUri(Elnerex.MindManager.Interop.Application.GeneralExportGroupUri).GroupControls;
        }

        [Test]
        public void ConnectingRegistersCommandsButtonsAndFiltersAndDisconnectingRemovesThem()
        {
            // The commands are compared in any order, while the filters are compared in order, pdf
            // before swf.
            Assert.That(_app.Commands.Select(c => c.Name), Is.EquivalentTo(new[] {
                "Export to elnerex player", "Export to Elnerex Player", "Export Elnerex Player", "Export Elnerex Player menu" }));
            Assert.That(ExportGroup().Single().Command.Caption, Is.EqualTo("Export to Elnerex Player"));
            Assert.That(_app.Ribbon.ApplicationMenu.Single().Command.Name, Is.EqualTo("Export to Elnerex Player"));
            Assert.That(_app.ExportFilters.Select(f => f.Extension), Is.EqualTo(new[] { "pdf", "swf" }));

            Disconnect();
            // After disconnection the sum of all four counts must be zero, so nothing the add-in
            // registered remains with the host.
            Assert.That(_app.Commands.Count + ExportGroup().Count + _app.Ribbon.ApplicationMenu.Count + _app.ExportFilters.Count, Is.Zero);
            Assert.That(_windows, Is.Empty);
        }

        [Test]
        public void AClickExportsTheMapToTheDialogsFileWithRelativeLinksMadeAbsolute()
        {
            // Console output is captured during the click so the filter descriptions written there
            // can be checked afterwards.
            StringWriter console = new StringWriter();
            TextWriter output = Console.Out;
            Console.SetOut(console);
            try
            {
                ExportGroup()[1].Command.Execute();
            }
            finally
            {
                Console.SetOut(output);
            }

            StringAssert.Contains("[Elnerex Player Document (*.pdf), Elnerex Player Document (Flash) (*.swf)]", console.ToString());
            string written = File.ReadAllText(Path.Combine(_folder, _name + ".pdf"));
            StringAssert.StartsWith("Elnerex Player PDF document", written);
            // The relative link is written as an absolute path under the map's folder, joined with
            // '/', while the web URL keeps Absolute="false".
            StringAssert.Contains("Url=\"" + _folder + "/notes/plan.txt\" Absolute=\"true\"", written);
            StringAssert.Contains("Url=\"https://example.com/site\" Absolute=\"false\"", written);
        }

        [Test]
        public void ACancelledDialogWritesNothing()
        {
            // With file dialogs cancelled, the folder must still hold only the map and no message
            // may appear.
            _app.CancelFileDialogs = true;
            ExportGroup()[1].Command.Execute();

            Assert.That(Directory.GetFiles(_folder), Is.EqualTo(new[] { _map }));
            Assert.That(_windows, Is.Empty);
        }

        [TestCase("Out.swf", "SWF", false)]
        [TestCase("Out.PDF", "SWF", true)]
        public void TheExtensionNotTheFilterPicksTheFormat(string fileName, string format, bool notice)
        {
            // The format follows the file's extension in any case ("Out.PDF" gives PDF), and a
            // window captioned "Elnerex Player Export" is expected only in the PDF case.
            _app.ExportFilters[1].ExportDocument(_app.ActiveDocument, Path.Combine(_folder, fileName));

            StringAssert.StartsWith("Elnerex Player " + format + " document", File.ReadAllText(Path.Combine(_folder, fileName)));
            Assert.That(_windows.Contains("Elnerex Player Export"), Is.EqualTo(notice));
        }

        [Test]
        public void AnExportThatNoViewerOpensIsOpenedByExplorerAndSucceeds()
        {
            string explorer = Path.Combine(_folder, "explorer.exe");
            // The script writes its first argument to a file beside itself, so the test can see
            // which file was handed to "explorer.exe".
            File.WriteAllText(explorer, "#!/bin/sh\necho \"$1\" > \"$0.opened\"\n");
            // chmod makes the script executable; otherwise it could not be started from PATH.
            System.Diagnostics.Process.Start("chmod", "+x " + explorer).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // The folder goes first on PATH, joined with ':', so its explorer.exe is found before
            // any other.
            Environment.SetEnvironmentVariable("PATH", _folder + ":" + path);
            try
            {
                string file = Path.Combine(_folder, "Out Plan.pdf");
                Assert.IsTrue(_app.ExportFilters[1].ExportDocument(_app.ActiveDocument, file));
                // The script runs in its own process, so the test polls up to 50 times at 100 ms,
                // about 5 seconds, for its output.
                for (int i = 0; i < 50 && !File.Exists(explorer + ".opened"); i++)
                    System.Threading.Thread.Sleep(100);
                Assert.AreEqual(file, File.ReadAllText(explorer + ".opened").Trim());
                Assert.That(_windows, Is.Empty);
            }
            finally
            {
                // PATH is restored even when an assertion fails, so other tests do not pick up the
                // script.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [TestCase(true, true, false, true)]
        [TestCase(false, true, false, false)]
        [TestCase(true, false, false, false)]
        [TestCase(true, true, true, false)]
        public void OnlyABrowsableLoadedDocumentEnablesTheCommands(bool open, bool browsable, bool loading, bool enabled)
        {
            // Both flags are set through ActiveDocument before it is cleared for the
            // closed-document case.
            _app.ActiveDocument.IsBrowsable = browsable;
            _app.ActiveDocument.ExternalDocument.IsLoading = loading;
            if (!open)
                _app.ActiveDocument = null;

            // Every command must share one state: enabled only when a document is open, browsable
            // and not loading.
            Assert.That(_app.Commands.Select(c => c.Enabled), Is.All.EqualTo(enabled));
        }

        [TestCase("pdf")]
        [TestCase("swf")]
        [TestCase(null)]
        public void ASendExportsTheMapToTheTempFolderInTheChosenFormat(string format)
        {
            // The answer picks the SWF radio button for "swf" and accepts; for null it clicks the
            // dialog's cancel button.
            _answer = form =>
            {
                if (format == "swf")
                    ((RadioButton)form.Controls.Find("radioButtonSWF", true)[0]).Checked = true;
                ((IButtonControl)(format == null ? form.CancelButton : form.AcceptButton)).PerformClick();
            };
            _app.Commands.First(c => c.Name == "Export Elnerex Player").Execute();

            // Sends write to the system temp folder, not _folder, so teardown would not remove
            // them; the finally block deletes them.
            string[] written = new[] { "pdf", "swf" }.Select(e => Path.Combine(Path.GetTempPath(), _name + "." + e)).Where(File.Exists).ToArray();
            try
            {
                Assert.That(_windows, Has.Member("Elnerex Player Format"));
                // Exactly one file with the chosen extension is expected, and none when the dialog
                // was cancelled.
                Assert.That(written.Select(Path.GetExtension), Is.EqualTo(format == null ? new string[0] : new[] { "." + format }));
                if (format != null)
                    StringAssert.StartsWith("Elnerex Player " + format.ToUpper() + " document", File.ReadAllText(written[0]));
            }
            finally
            {
                foreach (string file in written)
                    File.Delete(file);
            }
        }
    }
}
