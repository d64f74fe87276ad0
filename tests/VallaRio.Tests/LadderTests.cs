/*
 * Tests for importing, compiling, listing, exporting, copying, renaming, sorting and re-editing
 * ladder programs in a fresh project. Each test opens its own AppSession and starts a new project.
 * It feeds .ldr files built from Conveyor.ldr, often with one attribute replaced to provoke a
 * case. It then checks the project's ladder library, the rows of lvProgramList, the import log and
 * the messages the session saw. Tool chain failures come from WrappedToolChain, which swaps the
 * ComSpec shell only for the span of its using block.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ObroVel;
using TelvoTix;
using Xunit;

namespace VallaRio.Tests
{
    public class LadderTests
    {
        /// <summary>
        /// Reads the messages collected by the main window's importWindow field as strings, through
        /// app.Get.
        /// </summary>
        private static string[] ImportLog(AppSession app) => app.Get(() => app.Field<ImportWindow>("importWindow").logMessages.Select(m => m.ToString()).ToArray());

        [Fact]
        public void ImportedProgramsAreCompiledAndListedWithChecksumAndSize()
        {
            // The folder receives a renamed copy, so the same program text is imported under a
            // second file name.
            var folder = TestFiles.NewFolder();
            using (var app = new AppSession())
            {
                app.NewProject();
                app.Import(TestFiles.Data("Conveyor.ldr"), TestFiles.Copy("Conveyor.ldr", folder, "Sorter.ldr"));

                var conveyor = Project.Active.GetLadderProgram("Conveyor");
                // The first program of the library is the one imported first, Conveyor, and its
                // compile results are checked directly.
                var program = conveyor.Project.LadderLibrary.Programs[0];
                Assert.True(program.compiled);
                Assert.NotEqual(0, program.Checksum);
                Assert.True(program.downloadSize > 0);
                // The three columns are the name, the checksum in upper-case hex and the download
                // size in decimal.
                Assert.Equal(new[] { "Conveyor", program.Checksum.ToString("X"), program.downloadSize.ToString() }, app.Rows("lvProgramList")[0]);
                Assert.Equal("Sorter", app.Rows("lvProgramList")[1][0]);
                // The tag StartButton stands for IN:1 in the compiled program.
                Assert.Contains("StartButton", conveyor.Code);

                // Rung comments of several lines, random values and more than 32 one-shot rungs.
                var pulse = "      <Rungs Cnt=\"6\" Lvl=\"1\" Num=\"9\">\n        <CTC LVL=\"1\" TYP=\"0\" POS=\"1\" PA=\"1\" PB=\"1\" SRC=\"IN:3\" />\n"
                    + string.Concat(Enumerable.Range(2, 4).Select(position => "        <CTC LVL=\"1\" TYP=\"4\" POS=\"" + position + "\" PA=\"1\" PB=\"1\" />\n"))
                    + "        <CTC LVL=\"1\" TYP=\"2\" POS=\"6\" PA=\"1\" PB=\"1\" DST=\"OUT:2\" OP=\"5\" />\n      </Rungs>\n";
                // The &#xA; character reference is an XML line feed, so the rung comment reads
                // "Start", a newline, then "and stop". The two replacements add that comment and a
                // UOP attribute to existing elements. The third appends 33 copies of the pulse
                // rung before the program's closing tag, six elements each.
                File.WriteAllText(Path.Combine(folder, "Pulses.ldr"), File.ReadAllText(TestFiles.Data("Conveyor.ldr"))
                    .Replace("Num=\"1\">", "Num=\"1\" Cmt=\"Start&#xA;and stop\">")
                    .Replace("BOP=\"1\"", "UOP=\"13\" BOP=\"1\"")
                    .Replace("    </Program>", string.Concat(Enumerable.Repeat(pulse, 33)) + "    </Program>"));
                app.Import(Path.Combine(folder, "Pulses.ldr"));

                Assert.NotNull(Project.Active.GetLadderProgram("Pulses"));
                // The compiler writes its C output to ProgramSource, so the code generated for the
                // last import, Pulses, can be read back here.
                var code = File.ReadAllText(WrappedToolChain.ProgramSource);
                // Each line of the rung comment becomes its own tab-indented // line.
                Assert.Contains("\t//Start\n\t//and stop\n", code);
                Assert.Contains("SetReg(0, rand());", code);
                // With 33 added rungs the count passes 32, and the generated code is expected to
                // contain a shift by 32.
                Assert.Contains("(1LL << 32)", code);
            }
        }

        [Fact]
        public void ImportRefusesFilesThatAreNotOneLadderProgram()
        {
            var folder = TestFiles.NewFolder();
            var broken = Path.Combine(folder, "Broken.ldr");
            File.WriteAllText(broken, "not a ladder program");
            var twoPrograms = Path.Combine(folder, "Two.ldr");
            var xml = File.ReadAllText(TestFiles.Data("Conveyor.ldr"));
            var program = xml.Substring(xml.IndexOf("    <Program"), xml.IndexOf("  </LadderLibrary>") - xml.IndexOf("    <Program"));
            File.WriteAllText(twoPrograms, xml.Replace("  </LadderLibrary>", program + "  </LadderLibrary>"));
            using (var app = new AppSession())
            {
                app.NewProject();
                app.Import(broken);
                Assert.True(app.Saw("Could not open selected file."));

                app.Import(twoPrograms);
                Assert.True(app.Saw("The project must have one ladder program"));
                // Neither refused file adds anything to the library.
                Assert.Empty(Project.Active.LadderLibrary);
            }
        }

        [Fact]
        public void ADuplicateNameIsRenamedWithAWarning()
        {
            using (var app = new AppSession())
            {
                app.NewProject();
                app.Import(TestFiles.Data("Conveyor.ldr"));
                app.Import(TestFiles.Data("Conveyor.ldr"));

                Assert.True(app.Saw("Duplicate Names detected for \"Conveyor\""));
                // The second import of the same name gets the suffix "(1)" instead of replacing
                // the first program.
                Assert.Equal(new[] { "Conveyor", "Conveyor(1)" }, app.Rows("lvProgramList").Select(row => row[0]));
            }
        }

        [Fact]
        public void AProgramThatDoesNotCompileIsLeftOutAndItsErrorsAreLogged()
        {
            var folder = TestFiles.NewFolder();
            var path = Path.Combine(folder, "BadInput.ldr");
            // Each of the three files changes one element of Conveyor. The first reads from input
            // 99, the second writes to IN:1 instead of OUT:1, and the third replaces one element
            // with an element whose destination is BAR. Each change should produce its own error
            // message.
            File.WriteAllText(path, File.ReadAllText(TestFiles.Data("Conveyor.ldr")).Replace("SRC=\"IN:2\"", "SRC=\"IN:99\""));
            var toInput = Path.Combine(folder, "ToInput.ldr");
            File.WriteAllText(toInput, File.ReadAllText(TestFiles.Data("Conveyor.ldr")).Replace("DST=\"OUT:1\"", "DST=\"IN:1\""));
            var resetText = Path.Combine(folder, "ResetText.ldr");
            File.WriteAllText(resetText, File.ReadAllText(TestFiles.Data("Conveyor.ldr")).Replace("TYP=\"12\" POS=\"6\" PA=\"1\" PB=\"1\" BOP=\"1\" A1=\"REG:1\" A2=\"1\" DST=\"REG:1\"", "TYP=\"9\" POS=\"6\" PA=\"1\" PB=\"1\" DST=\"BAR\""));
            using (var app = new AppSession())
            {
                app.NewProject();
                app.Import(path, toInput, resetText);

                // All three fail to compile, so none reaches the library.
                Assert.Empty(Project.Active.LadderLibrary);
                Assert.Contains("COMPILE FAILED", ImportLog(app));
                Assert.Contains(ImportLog(app), message => message.Contains("'IN:99' ObroVel Digital Inputs can only be numbered 1 - 72"));
                Assert.Contains(ImportLog(app), message => message.Contains("'IN:1' ObroVel Digital Inputs are read only"));
                Assert.Contains(ImportLog(app), message => message.Contains("'BAR' Text Files cannot be reset"));
                // The import window stays open so its log of errors can be seen.
                Assert.True(app.Get(() => app.Field<ImportWindow>("importWindow").Visible));
            }
        }

        [Fact]
        public void AToolChainFailureLeavesTheProgramUncompiled()
        {
            using (var app = new AppSession())
            {
                app.NewProject();
                // Inside this block the wrapper deletes program.c before the tool chain runs.
                // Disposal then restores the previous ComSpec for the rest of the test.
                using (WrappedToolChain.Failing())
                    app.Import(TestFiles.Data("Conveyor.ldr"));

                Assert.Empty(Project.Active.LadderLibrary);
                Assert.Contains("COMPILE FAILED", ImportLog(app));
                // The tool chain's own error line is passed into the import log as it was written.
                Assert.Contains(ImportLog(app), message => message.StartsWith("pic32-gcc.exe: error:"));

                // A build that echoes its commands fills the pipe of its standard output.
                using (new WrappedToolChain("yes 'echo compiling' | head -c 300000"))
                    app.Import(TestFiles.Data("Conveyor.ldr"));
                // Even after 300000 bytes of output the build completes, and the program is added.
                Assert.Single(Project.Active.LadderLibrary);
            }
        }

        [Fact]
        public void ExportedProgramsImportAgainUnchanged()
        {
            var folder = TestFiles.NewFolder();
            using (var app = new AppSession())
            {
                app.NewProject();
                app.Import(TestFiles.Data("Conveyor.ldr"));
                // The checksum from the first import is the reference that the re-imported export
                // must match.
                var checksum = Project.Active.GetLadderProgram("Conveyor").Checksum;

                // Both answers are queued before ExportLadder_Click. The program list dialog
                // checks its first entry and presses Export, and the folder dialog then gets the
                // target folder.
                app.Answer(Dialog.With<LadderProgramList>(list =>
                {
                    Dialog.Control<CheckedListBox>(list, "ListLadderPrograms").SetItemChecked(0, true);
                    Dialog.Click(list, "Export");
                }));
                app.Answer(Dialog.Folder(folder));
                app.Call("ExportLadder_Click");

                Assert.True(File.Exists(Path.Combine(folder, "Conveyor.ldr")));
                app.Call("newProject_Click");
                app.Import(Path.Combine(folder, "Conveyor.ldr"));
                Assert.Equal(checksum, Project.Active.GetLadderProgram("Conveyor").Checksum);
            }
        }

        [Fact]
        public void ProgramsAreRenamedCopiedAndRemovedFromTheList()
        {
            using (var app = new AppSession())
            {
                app.NewProject();
                app.Import(TestFiles.Data("Conveyor.ldr"));
                app.Do(() => Project.Active.AddDevice(new VallaRio.XMLDevice { Config = Project.Config("192.168.1.20"), LadderProgramFileName = "Conveyor" }));
                var checksum = Project.Active.GetLadderProgram("Conveyor").Checksum;

                app.Select("lvProgramList", 0);
                app.Call("toolStripCopyProgram_Click");
                Assert.True(app.Saw("A copy of the selected program is created with name\nCopy001 Conveyor"));

                app.Select("lvProgramList", 0);
                // A rename to a name that is already used is refused with a message, and the list
                // keeps its names.
                app.Call("lvProgramList_AfterLabelEdit", new LabelEditEventArgs(0, "Copy001 Conveyor"));
                Assert.True(app.Saw("Program name already exists."));
                // The surrounding spaces are trimmed, so the program is listed as "Infeed".
                app.Call("lvProgramList_AfterLabelEdit", new LabelEditEventArgs(0, " Infeed "));
                // The names are sorted before comparing because the list's own order is not part
                // of the check.
                Assert.Equal(new[] { "Copy001 Conveyor", "Infeed" }, app.Rows("lvProgramList").Select(row => row[0]).OrderBy(name => name));
                Assert.Equal("Infeed", Project.Active.DeviceList.Single().LadderProgramFileName);

                // Looks up the row of Infeed by name, since its position in the list is not fixed.
                app.Select("lvProgramList", app.Rows("lvProgramList").ToList().FindIndex(row => row[0] == "Infeed"));
                // Yes is queued for the confirmation that removal asks for.
                app.Reply(DialogResult.Yes);
                app.Call("removeFromProjectToolStripMenuItem_Click");
                Assert.Equal("Copy001 Conveyor", app.Rows("lvProgramList").Single()[0]);
                Assert.Equal("", Project.Active.DeviceList.Single().LadderProgramFileName);

                // A program whose stored code no longer loads is not copied.
                var path = Path.Combine(TestFiles.NewFolder(), "Broken.d3gx");
                app.Answer(Dialog.Files(path));
                app.Call("btnSaveProject_Click");
                // Saves the project, then rewrites every Code element whose text has no '<' as an
                // empty <Code /> before reopening the file. This leaves Copy001 Conveyor without
                // loadable code.
                File.WriteAllText(path, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(path), "<Code>[^<]*</Code>", "<Code />"));
                app.Answer(Dialog.Files(path));
                app.Call("btnActiveProject_Click");
                app.Select("lvProgramList", 0);
                app.Call("toolStripCopyProgram_Click");
                // The failed copy adds no row, so the list still holds only Copy001 Conveyor.
                Assert.Equal("Copy001 Conveyor", app.Rows("lvProgramList").Single()[0]);
            }
        }

        [Fact]
        public void ListsSortByTheClickedColumnInTurnsAscendingAndDescending()
        {
            var folder = TestFiles.NewFolder();
            // Replacing OUT:1 with OUT:2 keeps Sorter from being identical to Conveyor, so the
            // checksum column has two different values to order.
            File.WriteAllText(Path.Combine(folder, "Sorter.ldr"), File.ReadAllText(TestFiles.Data("Conveyor.ldr")).Replace("OUT:1", "OUT:2"));
            using (var app = new AppSession())
            {
                app.NewProject();
                app.Import(TestFiles.Data("Conveyor.ldr"), Path.Combine(folder, "Sorter.ldr"));
                app.Do(() => Project.Active.AddDevice(new[] { new VallaRio.XMLDevice { Config = Project.Config("192.168.1.20") }, new VallaRio.XMLDevice { Config = Project.Config("192.168.1.9") } }));

                // After this single click on column 1, the expected order is descending by
                // unsigned checksum, each shown in hex as in the list.
                var checksums = Project.Active.LadderLibrary.Select(program => (uint)program.Checksum).OrderByDescending(value => value).Select(value => value.ToString("X"));
                app.Call("lvProgramList_ColumnClick", new ColumnClickEventArgs(1));
                Assert.Equal(checksums, app.Rows("lvProgramList").Select(row => row[1]));

                app.Call("lvDeviceList_ColumnClick", new ColumnClickEventArgs(0));
                Assert.Equal(new[] { "192.168.1.9", "192.168.1.20" }, app.Rows("lvDeviceList").Select(row => row[0]));
            }
        }

        [Fact]
        public void AProgramEditedInTheEditorIsReimportedAfterConfirmation()
        {
            using (var app = new AppSession())
            {
                app.NewProject();
                app.Import(TestFiles.Data("Conveyor.ldr"));
                var checksum = Project.Active.GetLadderProgram("Conveyor").Checksum;

                app.Select("lvProgramList", 0);
                // Double-clicking opens the selected program in the external editor on a copy at
                // Conveyor.ldr in the temporary folder.
                app.Call("lvProgramList_DoubleClick");
                var editedFile = Path.Combine(Path.GetTempPath(), "Conveyor.ldr");
                // Reaches the editor process through the private watchFiles list and the private
                // process field of its single entry, so the test can check it and kill it later.
                var editor = app.Get(() => ((System.Collections.IList)app.Field<object>("watchFiles")).Cast<object>().Select(watch => (System.Diagnostics.Process)Dialog.Private(watch, "process")).Single());
                try
                {
                    Assert.False(editor.HasExited);

                    app.Call("lvProgramList_DoubleClick");
                    Assert.True(app.Saw("ERROR: Ladder program is already open in another editor"));
                    var rename = new LabelEditEventArgs(0, "Renamed");
                    app.Call("lvProgramList_BeforeLabelEdit", rename, app.Field<ListView>("lvProgramList"));
                    Assert.True(rename.CancelEdit);

                    // Waits a little over one second before writing the edited file.
                    Thread.Sleep(1100);
                    File.WriteAllText(editedFile, File.ReadAllText(editedFile).Replace("OUT:1", "OUT:3"));
                    app.Reply(DialogResult.Yes);
                    // Polls until the project's Conveyor checksum differs from the one taken
                    // before editing.
                    app.WaitFor(() => Project.Active.GetLadderProgram("Conveyor").Checksum != checksum, "the edited program");

                    Assert.True(app.Saw("Conveyor program is changed. Update Project?"));
                    Assert.Contains("OUT:3", Project.Active.GetLadderProgram("Conveyor").Code);
                    // The list row shows the new checksum in hex after the update.
                    Assert.Equal(Project.Active.GetLadderProgram("Conveyor").Checksum.ToString("X"), app.Rows("lvProgramList").Single()[1]);
                }
                finally
                {
                    // The editor is killed in finally, so it does not outlive a failed assertion.
                    editor.Kill();
                }
            }
        }
    }
}
