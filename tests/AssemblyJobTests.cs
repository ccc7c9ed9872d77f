using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORLETIA.ProjectAssistant.Application.UseCases.Assemblies;
using LORLETIA.ProjectAssistant.Domain.Enums;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Infrastructure.SolidWorks;
using LORLETIA.ProjectAssistant.Localization;
using LORLETIA.ProjectAssistant.Presentation.CommandHandlers;
using SldWorks;
using Xunit;

namespace LORLETIA.ProjectAssistant.Tests
{
    /// <summary>Runs alone: Save Bodies reads the templates folder from SW_TEMPLATES, which every workspace sets.</summary>
    [CollectionDefinition(nameof(AssemblyJobTests), DisableParallelization = true)]
    public class AssemblyJobsCollection
    {
    }

    /// <summary>The assembly tab's jobs as CommandHandler_Assembly joins them, on a copy of the sample assembly.</summary>
    [Collection(nameof(AssemblyJobTests))]
    public class AssemblyJobTests : IDisposable
    {
        private const string Identity = "1 0 0 0 1 0 0 0 1 0 0 0 1 0 0 0";
        /// <summary>
        /// Same rotation as Identity, but with Bracket-1's translation 0.15, 0.05, 0.02; parts
        /// saved from Bracket-1's bodies must be inserted at exactly this place.
        /// </summary>
        private const string Bracket1Place = "1 0 0 0 1 0 0 0 1 0.15 0.05 0.02 1 0 0 0";
        /// <summary>
        /// OpenFrame back-dates these files and SavedFiles inspects them in this order, so the
        /// expected lists in the tests follow this order.
        /// </summary>
        private static readonly string[] ModelFiles = { "Bracket.SLDPRT", "Foot.SLDPRT", "Frame.SLDASM", "Support.SLDASM" };

        private readonly SampleWorkspace _workspace = new SampleWorkspace();
        private readonly RecordingNotifier _notifier = new RecordingNotifier();
        private readonly SolidWorksActiveDocumentGateway _documents;

        public AssemblyJobTests()
        {
            // Both the use cases and the expected strings in the asserts read this shared language
            // setting.
            Strings.UseLanguage("en");
            _documents = new SolidWorksActiveDocumentGateway(_workspace.App);
        }

        public void Dispose() => _workspace.Dispose();

        /// <summary>The sample assembly (Bracket-1 selected, as its file marks it), its model files dated back so saved ones show.</summary>
        private ModelDoc2 OpenFrame()
        {
            foreach (string file in ModelFiles)
            {
                // A write time in the year 2000 marks the file as untouched; this throws if a file
                // is missing, so tests delete files only after OpenFrame.
                File.SetLastWriteTimeUtc(_workspace.PathOf(file), new DateTime(2000, 1, 1));
            }

            // Opening happens after the back-dating, so opening itself must not write the files or
            // they would count as saved.
            return _workspace.Open("Frame.SLDASM");
        }

        private static void Select(ModelDoc2 assembly, params string[] names)
        {
            // Clearing first makes the call replace the selection; with no names it leaves nothing
            // selected.
            assembly.ClearSelection2(true);
            // Only the root component's direct children of the active configuration are searched;
            // nested components and names that are not found are skipped silently.
            object[] components = (object[])((Configuration)assembly.GetActiveConfiguration()).GetRootComponent3(true).GetChildren();
            foreach (Component2 component in components.Cast<Component2>().Where(c => names.Contains(c.Name2)))
            {
                component.Select4(true, null, false);
            }
        }

        private XElement SaveAndRead(ModelDoc2 model)
        {
            int errors = 0, warnings = 0;
            // Option 1 is swSaveAsOptions_Silent in the stub; errors and warnings are not checked,
            // only the returned result.
            Assert.True(model.Save3(1, ref errors, ref warnings));
            return XDocument.Load(model.GetPathName()).Root;
        }

        private static XElement Component(XElement assembly, string name) =>
            assembly.Elements("component").Single(c => (string)c.Attribute("name") == name);

        /// <summary>
        /// Positional order matters: the first flag is subAssemblies and the last is assemblies;
        /// length is Inches, mass Grams and volume Liters.
        /// </summary>
        private static PartStandardizationOptions Options(NameFilterMode mode = NameFilterMode.None, string text = "", bool subAssemblies = true, bool assemblies = false) =>
            new PartStandardizationOptions(subAssemblies, true, true, true, LinearUnit.Inches, false, LinearUnit.Millimeters,
                true, MassUnit.Grams, true, VolumeUnit.Liters, mode, text, assemblies);

        private UseCase_Assembly_StandardizeParts StandardizeUseCase() =>
            new UseCase_Assembly_StandardizeParts(_documents, new SolidWorksAssemblyStandardizationGateway(_workspace.App), _notifier);

        private string[] SavedFiles() =>
            ModelFiles.Where(f => File.Exists(_workspace.PathOf(f)) && File.GetLastWriteTimeUtc(_workspace.PathOf(f)).Year > 2000).ToArray();

        private UseCase_Assembly_SaveBodies SaveBodiesUseCase(SolidWorksSaveBodiesGateway gateway) =>
            new UseCase_Assembly_SaveBodies(_documents, gateway, new SolidWorksFileSystemGateway(), _notifier);

        [Fact]
        public void MoveAndFixToOrigin_SelectedComponentGetsIdentityTransform_FixFixesOnlyIt_NoneSelectedThrows()
        {
            ModelDoc2 frame = OpenFrame();
            var components = new SolidWorksAssemblyComponentGateway(_workspace.App);
            var move = new UseCase_Assembly_MoveComponentToOrigin(_documents, components, _notifier);
            Select(frame);
            // Select with no names clears Bracket-1, which the sample file marks as selected, so
            // the move refuses with the localized message.
            Assert.Equal(Strings.Get("Assembly.NoComponentSelected"), Assert.Throws<InvalidOperationException>(() => move.Execute()).Message);

            Select(frame, "Bracket-1");
            move.Execute();
            // Both brackets are selected, yet the asserts below expect only Bracket-2 to be moved
            // and fixed; Bracket-3 gets no fixed attribute.
            Select(frame, "Bracket-2", "Bracket-3");
            new UseCase_Assembly_FixComponentToOrigin(_documents, components, _notifier).Execute();

            XElement saved = SaveAndRead(frame);
            Assert.Equal(Identity, (string)Component(saved, "Bracket-1").Attribute("transform"));
            // Move alone resets the transform without fixing the component.
            Assert.Null(Component(saved, "Bracket-1").Attribute("fixed"));
            Assert.Equal(Identity, (string)Component(saved, "Bracket-2").Attribute("transform"));
            Assert.Equal("true", (string)Component(saved, "Bracket-2").Attribute("fixed"));
            Assert.Null(Component(saved, "Bracket-3").Attribute("fixed"));
            Assert.Equal(new[] { Strings.Get("Assembly.MoveToOrigin.Success"), Strings.Get("Assembly.FixToOrigin.Success") }, _notifier.Messages);
        }

        [Fact]
        public void StandardizeParts_SavesEveryPartWithUnitsViewAndOneBoundingBox_AfterResolvingLightweight()
        {
            ModelDoc2 frame = OpenFrame();

            StandardizeUseCase().Execute(Options());
            // A second run must still add no second bounding box (Assert.Single below) and must
            // not warn again, because the first run already resolved Support-1.
            StandardizeUseCase().Execute(Options());

            Assert.Equal(new[] { "Bracket.SLDPRT", "Foot.SLDPRT" }, SavedFiles());
            foreach (string part in new[] { "Bracket.SLDPRT", "Foot.SLDPRT" })
            {
                XElement saved = XDocument.Load(_workspace.PathOf(part)).Root;
                Assert.Equal("*Isometric", (string)saved.Attribute("view"));
                var units = saved.Elements("preference").ToDictionary(p => (int)p.Attribute("id"), p => (string)p.Attribute("value"));
                // Traced through the stub enums: id 1 swUnitSystem is 4 Custom, 2 swUnitsLinear is
                // 3 swINCHES, 4 mass is 1 Grams, 5 volume is 2 Liters; the dictionaries must match
                // exactly, so id 3 must not be written.
                Assert.Equal(new Dictionary<int, string> { { 1, "4" }, { 2, "3" }, { 4, "1" }, { 5, "2" } }, units);
                Assert.Single(saved.Elements("feature"), f => (string)f.Attribute("type") == "BoundingBox");
                Assert.Equal("false", (string)saved.Elements("toggle").Single().Attribute("value"));
                Assert.DoesNotContain(saved.Descendants("property"), p => (string)p.Attribute("name") == "__DIRTY__");
            }

            Assert.Same(frame, _workspace.App.ActiveDoc);
            // Suppression "2" is swComponentFullyResolved in the stub; the sample file starts
            // Support-1 at "1", lightweight.
            Assert.Equal("2", (string)Component(frame.Root, "Support-1").Attribute("suppression"));
            string success = Strings.Get("Standardize.Success");
            Assert.Equal(new[] { Strings.Get("Standardize.LightweightWarning"), success, success }, _notifier.Messages);
        }

        [Theory]
        [InlineData(NameFilterMode.StartsWith, " br ", true, false, "Bracket.SLDPRT")]
        [InlineData(NameFilterMode.Contains, "OO", true, false, "Foot.SLDPRT")]
        [InlineData(NameFilterMode.DoesNotContain, "bracket", true, false, "Foot.SLDPRT")]
        [InlineData(NameFilterMode.None, "xyz", false, false, "Bracket.SLDPRT")]
        [InlineData(NameFilterMode.Contains, "r", false, true, "Bracket.SLDPRT,Frame.SLDASM,Support.SLDASM")]
        public void StandardizeParts_NameFilterAndScope_DecideWhichFilesAreSaved(NameFilterMode mode, string text, bool subAssemblies, bool assemblies, string expected)
        {
            OpenFrame();

            StandardizeUseCase().Execute(Options(mode, text, subAssemblies, assemblies));

            Assert.Equal(expected.Split(','), SavedFiles());
        }

        [Fact]
        public void StandardizeParts_LightweightPromptDeclined_ChangesNothing_AndIsNotAskedWithoutSubAssemblies()
        {
            ModelDoc2 frame = OpenFrame();
            // Declines the lightweight warning prompt, so the run is cancelled before any file is
            // written and Support-1 stays lightweight.
            _notifier.ConfirmAnswer = false;

            StandardizeUseCase().Execute(Options());

            Assert.Empty(SavedFiles());
            Assert.Equal("1", (string)Component(frame.Root, "Support-1").Attribute("suppression"));
            Assert.Equal(new[] { Strings.Get("Standardize.LightweightWarning"), Strings.Get("Standardize.Cancelled") }, _notifier.Messages);

            _notifier.Messages.Clear();
            // ConfirmAnswer is still false, so reporting success with no Cancelled message shows
            // that no prompt was raised when sub-assemblies are left out.
            StandardizeUseCase().Execute(Options(subAssemblies: false));

            Assert.Equal(new[] { Strings.Get("Standardize.Success") }, _notifier.Messages);
        }

        [Fact]
        public void StandardizeParts_MissingPartIsListedWithItsReason_UnsavedAssemblyIsRefused()
        {
            OpenFrame();
            // Deleted only after OpenFrame, whose back-dating would throw on a missing file; the
            // run goes on with the remaining files.
            File.Delete(_workspace.PathOf("Foot.SLDPRT"));

            StandardizeUseCase().Execute(Options());

            string failure = "• " + _workspace.PathOf("Foot.SLDPRT") + Environment.NewLine + "   "
                + Strings.Format("Standardize.OpenError.WithReasons", Strings.Get("Standardize.OpenError.NotFound"));
            string nl2 = Environment.NewLine + Environment.NewLine;
            // Expected layout: heading, blank line, summary, blank line, then one bullet per
            // failed file with its path, a newline, three spaces and the reason.
            Assert.Equal(Strings.Get("Standardize.SomeLeftOut") + nl2 + Strings.Format("Standardize.Summary", 1, 1) + nl2 + failure, _notifier.Messages.Last());

            string template = _workspace.PathOf("Assembly.asmdot");
            File.WriteAllText(template, "<assembly view=\"*Front\" />");
            // A document made from a template has no saved path yet, and the use case must refuse
            // it with Common.MustBeSaved.
            _workspace.App.NewDocument(template, 0, 0, 0);
            var error = Assert.Throws<InvalidOperationException>(() => StandardizeUseCase().Execute(Options()));
            Assert.Equal(Strings.Get("Common.MustBeSaved"), error.Message);
        }

        [Fact]
        public void SaveBodies_EachCutListBodyBecomesAPartInsertedAndFixedAtTheComponentsPlace()
        {
            ModelDoc2 frame = OpenFrame();
            var gateway = new SolidWorksSaveBodiesGateway(_workspace.App);
            UseCase_Assembly_SaveBodies useCase = SaveBodiesUseCase(gateway);

            // Bracket-1 is selected as the file marks it; each cut-list body gets one item, with a
            // numbered "Temporary Name" and the workspace folder as target.
            SaveBodiesPlan plan = useCase.Prepare();

            Assert.Equal("Bracket-1", plan.ComponentName);
            Assert.Equal(_workspace.Folder, plan.TargetFolderPath);
            Assert.Equal(
                new[] { "Temporary Name 1|Cut-List-Item1|Bracket Plate", "Temporary Name 2|Cut-List-Item2|Boss", "Temporary Name 3|Cut-List-Item3|Tube" },
                plan.Items.Select(i => i.PartName + "|" + i.CutListFolderName + "|" + i.BodyName));

            // What the form does while its rows are picked and when it closes.
            gateway.HighlightCutListFolder(1);
            XElement highlighted = frame.Selection.Single();
            // Index 1 is the second item, so only the body Boss ends up selected.
            Assert.Equal("body Boss", highlighted.Name.LocalName + " " + (string)highlighted.Attribute("name"));
            gateway.RestoreComponentSelection();
            Assert.Equal("Bracket-1", (string)frame.Selection.Single().Attribute("name"));

            string[] names = { "Plate", "Boss", "Tube" };
            // The renamed items replace the suggestions; plan.Items is still read below for the
            // body names.
            useCase.Execute(plan.Items.Select((item, i) => item.WithPartName(names[i])).ToList());

            Assert.Equal(new[] { Strings.Get("SaveBodies.Success") }, _notifier.Messages);
            XElement assembly = SaveAndRead(frame);
            for (int i = 0; i < names.Length; i++)
            {
                XElement part = XDocument.Load(_workspace.PathOf(names[i] + ".SLDPRT")).Root;
                // Each new part must hold only the body of its own item.
                Assert.Equal(new[] { plan.Items[i].BodyName }, part.Descendants("body").Select(b => (string)b.Attribute("name")));
                XElement inserted = Component(assembly, names[i] + "-1");
                Assert.Equal(_workspace.PathOf(names[i] + ".SLDPRT"), (string)inserted.Attribute("path"));
                // Every inserted part lands at Bracket-1's place and is fixed, under the name
                // <part>-1.
                Assert.Equal(Bracket1Place, (string)inserted.Attribute("transform"));
                Assert.Equal("true", (string)inserted.Attribute("fixed"));
            }
        }

        [Fact]
        public void SaveBodies_SuggestedNamesSkipExistingFilesAndKeepCounting()
        {
            OpenFrame();
            File.WriteAllText(_workspace.PathOf("Temporary Name 1.SLDPRT"), "<part />");
            File.WriteAllText(_workspace.PathOf("Temporary Name 3.SLDPRT"), "<part />");

            SaveBodiesPlan plan = SaveBodiesUseCase(new SolidWorksSaveBodiesGateway(_workspace.App)).Prepare();

            // Existing files take 1 and 3, so the three bodies get 2, then 4 and 5: the counter
            // keeps rising past the last number used instead of filling gaps.
            Assert.Equal(new[] { "Temporary Name 2", "Temporary Name 4", "Temporary Name 5" }, plan.Items.Select(i => i.PartName));
        }

        [Fact]
        public void SaveBodies_PrepareRefusesNoneTwoOrALightweightComponent()
        {
            ModelDoc2 frame = OpenFrame();
            // Selects anew and builds a fresh use case on each call; Prepare reports the refusal
            // in BlockingMessage and does not throw.
            Func<string[], string> refusal = selected =>
            {
                Select(frame, selected);
                return SaveBodiesUseCase(new SolidWorksSaveBodiesGateway(_workspace.App)).Prepare().BlockingMessage;
            };

            Assert.Equal(Strings.Get("SaveBodies.SelectPart"), refusal(new string[0]));
            Assert.Equal(Strings.Get("SaveBodies.SelectOnlyOne"), refusal(new[] { "Bracket-1", "Bracket-2" }));
            // Support-1 is lightweight in the sample file, so its name appears in the refusal.
            Assert.Equal(Strings.Format("SaveBodies.Lightweight", "Support-1"), refusal(new[] { "Support-1" }));
        }

        [Fact]
        public void SaveBodies_OnASubAssembly_TheHandlerShowsWhyInsteadOfThrowing()
        {
            // Removing suppression="1" makes Support-1 resolved, so Prepare passes the lightweight
            // check and reaches the one that rejects a sub-assembly; this rewrite runs before
            // OpenFrame so the back-dating still applies.
            File.WriteAllText(_workspace.PathOf("Frame.SLDASM"), File.ReadAllText(_workspace.PathOf("Frame.SLDASM")).Replace("suppression=\"1\"", ""));
            Select(OpenFrame(), "Support-1");

            // Collects the message boxes shown; the handler must catch the exception and wrap its
            // message in Common.UnexpectedError.
            List<string> shown = MessageBoxes.Answer(() => new CommandHandler_Assembly(_workspace.App).OnSaveBodies());

            Assert.Equal(new[] { Strings.Format("Common.UnexpectedError", Strings.Get("SaveBodies.NotAPart")) }, shown);
        }

        [Fact]
        public void SaveBodies_APartThatCannotBeSaved_IsSummarizedWhileTheOthersAreInserted()
        {
            OpenFrame();
            var gateway = new SolidWorksSaveBodiesGateway(_workspace.App);
            UseCase_Assembly_SaveBodies useCase = SaveBodiesUseCase(gateway);
            IReadOnlyList<SaveBodiesPlanItem> items = useCase.Prepare().Items;
            // Boss is aimed at a folder that does not exist, so only its save fails; Plate and
            // Tube are still created.
            string[] names = { "Plate", Path.Combine("no such folder", "Boss"), "Tube" };

            useCase.Execute(items.Select((item, i) => item.WithPartName(names[i])).ToList());

            string nl2 = Environment.NewLine + Environment.NewLine;
            string expected = Strings.Get("SaveBodies.SomeLeftOut") + nl2 + Strings.Format("SaveBodies.CreatedSummary", 2, 3, 2) + nl2
                + "• " + names[1] + Environment.NewLine + "   " + Strings.Format("SaveBodies.SaveFailed", "Boss.SLDPRT", 1);
            Assert.Equal(new[] { expected }, _notifier.Messages);
            Assert.True(File.Exists(_workspace.PathOf("Plate.SLDPRT")) && File.Exists(_workspace.PathOf("Tube.SLDPRT")));
        }
    }
}
