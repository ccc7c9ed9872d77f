/*
 * Runs each part-tab use case against a workspace holding a copy of the sample part, then checks
 * what changed in the model or on disk. Every test opens the bracket through the shared workspace
 * and builds the use case from the gateways made in the constructor. It reads the outcome back in
 * one of three ways: through the cut-list gateway, by saving and parsing the model file as XML, or
 * by looking at files written beside the part. The recording notifier collects the messages the
 * use cases show and answers their confirm prompts. xUnit builds a fresh instance per test and
 * Dispose releases the workspace, so no document or file carries over between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using LORLETIA.ProjectAssistant.Application.UseCases.Parts;
using LORLETIA.ProjectAssistant.Domain.Enums;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Domain.Services;
using LORLETIA.ProjectAssistant.Infrastructure.SolidWorks;
using LORLETIA.ProjectAssistant.Infrastructure.SolidWorks.Services;
using LORLETIA.ProjectAssistant.Localization;
using SldWorks;
using Xunit;

namespace LORLETIA.ProjectAssistant.Tests
{
    /// <summary>The part tab's jobs as CommandHandler_Part joins them, on a copy of the sample part.</summary>
    public class PartJobTests : IDisposable
    {
        /// <summary>
        /// Holds the application and the folder with the sample files; every path the tests check
        /// is built from its Folder or PathOf.
        /// </summary>
        private readonly SampleWorkspace _workspace = new SampleWorkspace();
        /// <summary>
        /// Captures the messages the use cases show and supplies ConfirmAnswer to their confirm
        /// prompts, so a test can script the yes or no reply.
        /// </summary>
        private readonly RecordingNotifier _notifier = new RecordingNotifier();
        private readonly SolidWorksActiveDocumentGateway _documents;
        private readonly SolidWorksCutListGateway _cutList;

        public PartJobTests()
        {
            // Pins the language before anything is built, so Strings.Get in the assertions and in
            // the use cases read the same text.
            Strings.UseLanguage("en");
            // Both gateways wrap the same application, so they see whichever document the test
            // last opened or created.
            _documents = new SolidWorksActiveDocumentGateway(_workspace.App);
            _cutList = new SolidWorksCutListGateway(_workspace.App);
        }

        public void Dispose()
        {
            _workspace.Dispose();
        }

        private ModelDoc2 OpenBracket()
        {
            return _workspace.Open("Bracket.SLDPRT");
        }

        /// <summary>Saves the active model and reads the model file back.</summary>
        private XElement SavedModel()
        {
            int errors = 0, warnings = 0;
            // The save has to succeed before reading, because the assertions parse the file on
            // disk rather than the open document.
            Assert.True(((ModelDoc2)_workspace.App.ActiveDoc).Save3(1, ref errors, ref warnings));
            // The saved part parses as XML: the root carries attributes such as view, and its
            // feature children carry the cut-list folders and their property elements.
            return XDocument.Load(_workspace.PathOf("Bracket.SLDPRT")).Root;
        }

        private static Dictionary<string, string> PropertiesOf(XElement model, string folder)
        {
            // Single fails the test when no feature, or more than one, has the folder name, and
            // ToDictionary fails on a repeated property name.
            return model.Elements("feature").Single(f => (string)f.Attribute("name") == folder)
                .Elements("property").ToDictionary(p => (string)p.Attribute("name"), p => (string)p.Attribute("value"));
        }

        private UseCase_Part_RenameCutListItems RenameUseCase()
        {
            return new UseCase_Part_RenameCutListItems(_documents, _cutList, new CutListItemNameGenerator(), _notifier);
        }

        private UseCase_Part_ExportFlatPatterns ExportUseCase()
        {
            return new UseCase_Part_ExportFlatPatterns(_documents, _cutList, new SolidWorksFileSystemGateway(), _notifier);
        }

        private void InsertCutListInfo()
        {
            // Several tests call this before saving or exporting because the export names and
            // cut-list properties only exist after the insert has run.
            new UseCase_Part_InsertCutListInfo(_documents, _cutList, new CutListCustomPropertyBuilder()).Execute();
        }

        [Fact]
        public void RenameCutList_NumbersItemsFromPrefix_AndRestoreByPositionPutsOldNamesBack()
        {
            OpenBracket();
            // Read before the rename so the restore step below has the old names to put back.
            IReadOnlyList<CutListItemInfo> original = _cutList.GetCutListItems();

            RenameUseCase().Execute("BR");
            IReadOnlyList<CutListItemInfo> renamed = _cutList.GetCutListItems();

            // The three items are numbered from 1 in their listed order, so prefix BR gives BR-1,
            // BR-2 and BR-3.
            Assert.Equal(new[] { "BR-1", "BR-2", "BR-3" }, renamed.Select(i => i.CurrentName));
            Assert.Equal(new[] { Strings.Get("RenameCutList.Success") }, _notifier.Messages);
            // Checks that the new names reached the saved file, not only the open document.
            Assert.Equal(new[] { "BR-1", "BR-2", "BR-3" }, SavedModel().Elements("feature")
                .Where(f => (string)f.Attribute("type") == "CutListFolder").Select(f => (string)f.Attribute("name")));

            // Cancel on the page: the handler pairs current ids with original names by position.
            _cutList.RenameCutListItems(renamed.Select(i => i.Id).ToList(), original.Select(i => i.CurrentName).ToList());
            // Ids read after the rename are paired with names read before it, so this only
            // restores item 1 to its old name if both reads list the items in the same order.
            Assert.Equal(original.Select(i => i.CurrentName), _cutList.GetCutListItems().Select(i => i.CurrentName));
        }

        [Fact]
        public void RenameCutList_SwapsNamesWithoutClash_AndRejectsUnpairedLists()
        {
            OpenBracket();

            // Each target name is still held by the other item when the call begins; the assertion
            // below shows the swap completes and item 3 keeps its name.
            _cutList.RenameCutListItems(new[] { "Cut-List-Item1", "Cut-List-Item2" }, new[] { "Cut-List-Item2", "Cut-List-Item1" });

            Assert.Equal(new[] { "Cut-List-Item2", "Cut-List-Item1", "Cut-List-Item3" }, _cutList.GetCutListItems().Select(i => i.CurrentName));
            // Lists of unequal length throw ArgumentException.
            Assert.Throws<ArgumentException>(() => _cutList.RenameCutListItems(new[] { "Cut-List-Item1" }, new string[0]));
        }

        [Fact]
        public void RenameCutList_UnsavedPart_IsReportedUnsaved_AndUseCaseRenamesNothing()
        {
            // Creates a part from the template that has never been saved.
            _workspace.App.NewDocument(_workspace.PathOf("Part.prtdot"), 0, 0, 0);

            ActiveDocumentInfo document = _documents.GetActiveDocument();
            // The use case throws before renaming or notifying, which is why the notifier stays
            // empty below.
            var error = Assert.Throws<InvalidOperationException>(() => RenameUseCase().Execute("X"));

            Assert.Equal(DocumentType.Part, document.Type);
            Assert.False(document.IsSaved);
            Assert.Equal(Strings.Get("Common.MustBeSaved"), error.Message);
            Assert.Empty(_notifier.Messages);
        }

        [Fact]
        public void SetIsometricView_ShowsThePartFromIsometric()
        {
            OpenBracket();

            new UseCase_Part_SetIsometricView(new ActiveDocumentViewService(_workspace.App)).Execute();

            // The view only appears in the file after a save, so SavedModel both persists the view
            // and reads it back.
            Assert.Equal("*Isometric", (string)SavedModel().Attribute("view"));
        }

        [Fact]
        public void InsertCutListInfo_WritesEachItemTypesProperties_AndKeepsSolidLinks()
        {
            OpenBracket();

            InsertCutListInfo();
            XElement model = SavedModel();

            // Item1 is a sheet item, Item2 a solid and Item3 a weldment, and each type gets its
            // own property set.
            Dictionary<string, string> sheet = PropertiesOf(model, "Cut-List-Item1");
            Assert.Equal("Sheet 2 x 100 x 300", sheet["CL-DESCRIPTION"]);
            // The stored export name holds a quoted link to the item-name property, which
            // GetExportName resolves to the real name. Asking for quantity inserts (Qty 2) before
            // the material.
            Assert.Equal("\"SW-CutListItemName\" (S235)(#2)", sheet["CL-EXPORT-NAME"]);
            Assert.Equal("Cut-List-Item1 (S235)(#2)", _cutList.GetExportName("Cut-List-Item1", false));
            Assert.Equal("Cut-List-Item1 (Qty 2)(S235)(#2)", _cutList.GetExportName("Cut-List-Item1", true));
            Dictionary<string, string> solid = PropertiesOf(model, "Cut-List-Item2");
            // Quoted values are links to other properties and are stored as the link text, not as
            // the value they resolve to.
            Assert.Equal("\"Mass\"", solid["CL-MASS"]);
            Assert.Equal("AISI 304", solid["CL-MATERIAL"]);
            Assert.Equal(" ", solid["CL-DESCRIPTION"]);
            Dictionary<string, string> weldment = PropertiesOf(model, "Cut-List-Item3");
            Assert.Equal("TUBE 40 X 40 X 3", weldment["CL-DESCRIPTION"]);
            Assert.Equal("4", weldment["CL-QUANTITY"]);
            // The weldment gets no export name, which matches the export test where only the sheet
            // item produces files.
            Assert.False(weldment.ContainsKey("CL-EXPORT-NAME"));
        }

        [Fact]
        public void Builder_SolidWithoutResolvedMaterial_LinksThePartFile_AndKeepsWhatIsSet()
        {
            // Most fields are left empty, so the builder has no material of its own to write and
            // falls back to a link into the named part file.
            var properties = new CutListItemProperties("", "", "", "1", "S235", "", "");

            IReadOnlyList<CutListCustomProperty> solid = new CutListCustomPropertyBuilder()
                .BuildProperties(CutListItemType.Solid, properties, "Bracket.SLDPRT");

            Assert.Equal("\"SW-Material@@@CutListItem@Bracket.SLDPRT\"", solid.Single(p => p.Name == "CL-MATERIAL").Value);
            // Every solid property is skipped where the item already holds a link, and the
            // description does not overwrite an existing value; the next test shows this on a real
            // part.
            Assert.All(solid, p => Assert.True(p.SkipIfCurrentlyLinked));
            Assert.False(solid.Single(p => p.Name == "CL-DESCRIPTION").OverwriteExisting);
        }

        [Fact]
        public void InsertCutListInfo_SolidDescriptionTypedByUser_IsKept()
        {
            Feature solid = OpenBracket().FirstFeature();
            while (solid.Name != "Cut-List-Item2") solid = solid.GetNextFeature();
            // Gives the solid a description of its own before the insert, which must then leave it
            // unchanged.
            solid.CustomPropertyManager.Add3("CL-DESCRIPTION", 30, "Boss 20", 1);

            InsertCutListInfo();

            Assert.Equal("Boss 20", PropertiesOf(SavedModel(), "Cut-List-Item2")["CL-DESCRIPTION"]);
        }

        [Fact]
        public void ExportFlatPatterns_WritesOneFilePerSheetItemAndFormat_NamedWithQuantity()
        {
            OpenBracket();
            InsertCutListInfo();

            // The flags turn on DWG, DXF, quantity in the name and the separate subfolder, and
            // leave the custom folder off with no path.
            ExportUseCase().Execute(new ExportFlatPatternsOptions(true, true, true, true, false, null));

            string folder = _workspace.PathOf(UseCase_Part_ExportFlatPatterns.ExportSubFolderName);
            // Only the sheet item is exported, so two formats give exactly two files, each named
            // with the export name plus quantity from the inserted properties.
            Assert.Equal(new[] { "Cut-List-Item1 (Qty 2)(S235)(#2).dwg", "Cut-List-Item1 (Qty 2)(S235)(#2).dxf" },
                Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
            // Either file would do here; the content names the item it was flattened from.
            Assert.Contains("flat pattern of Cut-List-Item1", File.ReadAllText(Directory.GetFiles(folder)[0]));
            Assert.Equal(new[] { Strings.Get("FlatPatterns.Success") }, _notifier.Messages);
        }

        [Theory]
        [InlineData(false, false, "")]
        [InlineData(true, true, "custom")]
        public void ExportFlatPatterns_FolderChoice_PartFolderWithoutOptions_CustomBeforeSeparate(bool separate, bool custom, string subFolder)
        {
            OpenBracket();
            // For the first case an empty subfolder makes Path.Combine return the part folder
            // itself, so output is expected beside the part.
            string expected = Path.Combine(_workspace.Folder, subFolder);

            // The second case turns on both folder options and the file lands in the custom path,
            // which shows custom wins over separate.
            ExportUseCase().Execute(new ExportFlatPatternsOptions(true, false, false, separate, custom, custom ? expected : null));

            // No insert runs in this test, so the file is named after the item alone.
            Assert.True(File.Exists(Path.Combine(expected, "Cut-List-Item1.dwg")));
        }

        [Fact]
        public void ExportFlatPatterns_BlankCustomFolder_FailsWithItsMessage_AndWritesNothing()
        {
            OpenBracket();
            // Snapshot of every file and folder, so the test can show that nothing at all was
            // created.
            string[] before = Directory.GetFileSystemEntries(_workspace.Folder);

            var error = Assert.Throws<InvalidOperationException>(() =>
                ExportUseCase().Execute(new ExportFlatPatternsOptions(true, true, false, false, true, "  ")));

            Assert.Equal(Strings.Get("FlatPatterns.SelectCustomFolder"), error.Message);
            Assert.Equal(before, Directory.GetFileSystemEntries(_workspace.Folder));
        }

        [Fact]
        public void OpenFileLocation_HandsThePartFolderToTheFileManager()
        {
            OpenBracket();
            string bin = Path.Combine(_workspace.Folder, "bin");
            string record = Path.Combine(_workspace.Folder, "opened.txt");
            Directory.CreateDirectory(bin);
            string explorer = Path.Combine(bin, "explorer.exe");
            // Puts a shell script named explorer on PATH that writes its arguments to a file, so
            // the test can see which folder the use case asked to open.
            File.WriteAllText(explorer, "#!/bin/sh\nprintf '%s' \"$*\" > '" + record + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + explorer + "\"").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // Prepending puts the script ahead of any real explorer, and the finally block
            // restores PATH even if the use case throws.
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
            try
            {
                new UseCase_Part_OpenFileLocation(_documents, new SolidWorksFileSystemGateway()).Execute();
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }

            // The launch is not awaited, so the test polls up to 50 times at 100 ms, about five
            // seconds, for the record to appear, then waits once more so the write can finish.
            for (int i = 0; i < 50 && !File.Exists(record); i++) Thread.Sleep(100);
            Thread.Sleep(100);
            // The script joins all its arguments, so the record matches only when the folder is
            // the whole argument list.
            Assert.Equal(_workspace.Folder, File.ReadAllText(record));
        }

        [Fact]
        public void ShowFileInfo_GivesThePartsNameFolderAndPath()
        {
            OpenBracket();

            ActiveDocumentInfo info = new UseCase_Part_ShowFileInfo(_documents).Execute();

            Assert.Equal(DocumentType.Part, info.Type);
            Assert.Equal("Bracket", info.FileNameWithoutExtension);
            Assert.Equal(_workspace.Folder, info.FolderPath);
            Assert.Equal(_workspace.PathOf("Bracket.SLDPRT"), info.FilePath);
        }

        [Fact]
        public void ExportToIges_AfterYesWritesIgsBesideThePart_AfterNoNothing()
        {
            OpenBracket();
            var useCase = new UseCase_Part_ExportToIges(_documents, new SolidWorksPartExportGateway(_workspace.App), _notifier);
            string igs = _workspace.PathOf("Bracket.igs");

            // With a no reply, the run must leave no file; the same use case instance then runs
            // again with a yes.
            _notifier.ConfirmAnswer = false;
            useCase.Execute();
            Assert.False(File.Exists(igs));

            _notifier.ConfirmAnswer = true;
            useCase.Execute();
            Assert.Contains("format: igs", File.ReadAllText(igs));
            // Last is used because earlier entries may come from the declined run.
            Assert.Equal(Strings.Get("Iges.Success"), _notifier.Messages.Last());
        }
    }
}
