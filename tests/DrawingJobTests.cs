/*
 * Runs each drawing use case over the real SolidWorks gateways, built on the sample workspace's
 * application, with a RecordingNotifier that captures messages and answers confirmations through
 * ConfirmAnswer. A test may first change a sample file's XML with EditSample, then open
 * Bracket.SLDDRW and execute a use case. It then checks either the files exported into the
 * workspace folder or, for view jobs, the first sheet's views as read back after
 * SavedViewsOfSheet1 saves the drawing. English is selected in the constructor, so expected texts
 * come from the same Strings table the use cases read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORLETIA.ProjectAssistant.Application.UseCases.Drawings;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Domain.Ports;
using LORLETIA.ProjectAssistant.Infrastructure.SolidWorks;
using LORLETIA.ProjectAssistant.Localization;
using SldWorks;
using Xunit;

namespace LORLETIA.ProjectAssistant.Tests
{
    /// <summary>The drawing tab's jobs as CommandHandler_Drawing joins them, on a copy of the two-sheet sample drawing.</summary>
    public class DrawingJobTests : IDisposable
    {
        /// <summary>
        /// This is the sheet's top edge in drawing units, the y on which the placement checks
        /// expect new views' bottom edges.
        /// </summary>
        private const double SheetHeight = 0.297;

        /// <summary>
        /// Each test instance works on its own copy of the samples, released in Dispose.
        /// </summary>
        private readonly SampleWorkspace _workspace = new SampleWorkspace();
        private readonly RecordingNotifier _notifier = new RecordingNotifier();

        public DrawingJobTests()
        {
            Strings.UseLanguage("en");
        }

        public void Dispose()
        {
            _workspace.Dispose();
        }

        /// <summary>
        /// These properties are expression-bodied, so every access creates a new gateway over the
        /// same application object.
        /// </summary>
        private SolidWorksActiveDocumentGateway Documents => new SolidWorksActiveDocumentGateway(_workspace.App);
        private SolidWorksDrawingExportGateway Export => new SolidWorksDrawingExportGateway(_workspace.App);
        private SolidWorksDrawingViewGateway Views => new SolidWorksDrawingViewGateway(_workspace.App);

        /// <summary>Changes a sample file of the copy before it is opened.</summary>
        private void EditSample(string fileName, Action<XElement> edit)
        {
            // The callback receives the root element and changes it in place, and saving to the
            // same path overwrites the workspace copy.
            XDocument model = XDocument.Load(_workspace.PathOf(fileName));
            edit(model.Root);
            model.Save(_workspace.PathOf(fileName));
        }

        private ModelDoc2 OpenDrawing()
        {
            return _workspace.Open("Bracket.SLDDRW");
        }

        /// <summary>Saves the active drawing (File > Save) and returns the views of its first sheet, by name.</summary>
        private Dictionary<string, XElement> SavedViewsOfSheet1()
        {
            int errors = 0, warnings = 0;
            // Save3 must report success, and the file is then read back as XML, so the checks see
            // what was persisted.
            Assert.True(((ModelDoc2)_workspace.App.ActiveDoc).Save3(1, ref errors, ref warnings));
            // Views are keyed by their name attribute, and a duplicate name would make
            // ToDictionary throw and fail the test.
            return XDocument.Load(_workspace.PathOf("Bracket.SLDDRW")).Root.Elements("sheet").First()
                .Elements("view").ToDictionary(v => (string)v.Attribute("name"));
        }

        private static double Number(XElement element, string attribute)
        {
            // The invariant culture makes decimal points parse the same on machines that use a
            // comma separator.
            return double.Parse((string)element.Attribute(attribute), System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void ExportToPdf_AfterYes_WritesTheDrawingPdfBesideIt()
        {
            OpenDrawing();

            new UseCase_Drawing_ExportToPdf(Documents, Export, _notifier).Execute();

            // One PDF covers both sheets, unlike the DWG and DXF exports, which write one file per
            // sheet.
            string pdf = File.ReadAllText(_workspace.PathOf("Bracket.pdf"));
            Assert.Contains("sheet: Sheet1", pdf);
            Assert.Contains("sheet: Sheet2", pdf);
            // The notifier answers the confirmation with yes by default, so the confirmation and
            // the success message are both recorded, in that order.
            Assert.Equal(new[] { Strings.Get("DrawingExport.ConfirmPdf"), Strings.Get("DrawingExport.SuccessPdf") }, _notifier.Messages);
        }

        [Fact]
        public void ExportToDwg_WritesOneFilePerSheet_AndRestoresTheOverwritePreference()
        {
            OpenDrawing();
            // The value 2 is set before the run and checked again afterwards, so the export must
            // leave this preference as it found it.
            _workspace.App.SetUserPreferenceIntegerValue(253, 2);

            new UseCase_Drawing_ExportToDwg(Documents, Export, _notifier).Execute();

            // Each sheet of a multi-sheet drawing gets a two-digit suffix: Bracket_01 for Sheet1
            // and Bracket_02 for Sheet2.
            Assert.Contains("sheet: Sheet1", File.ReadAllText(_workspace.PathOf("Bracket_01.dwg")));
            Assert.Contains("sheet: Sheet2", File.ReadAllText(_workspace.PathOf("Bracket_02.dwg")));
            Assert.Equal(2, _workspace.App.GetUserPreferenceIntegerValue(253));
            Assert.Equal(Strings.Get("DrawingExport.SuccessDwg"), _notifier.Messages.Last());
        }

        [Fact]
        public void ExportToDxf_WritesOneFilePerSheet()
        {
            OpenDrawing();

            new UseCase_Drawing_ExportToDxf(Documents, Export, _notifier).Execute();

            Assert.Contains("format: dxf", File.ReadAllText(_workspace.PathOf("Bracket_01.dxf")));
            Assert.Contains("sheet: Sheet2", File.ReadAllText(_workspace.PathOf("Bracket_02.dxf")));
            Assert.Equal(Strings.Get("DrawingExport.SuccessDxf"), _notifier.Messages.Last());
        }

        [Fact]
        public void SheetExport_OfASingleSheetDrawing_WritesOneFileWithoutSheetNumber()
        {
            // Removing the last sheet element leaves only Sheet1 in the drawing file.
            EditSample("Bracket.SLDDRW", drawing => drawing.Elements("sheet").Last().Remove());
            OpenDrawing();

            new UseCase_Drawing_ExportToDwg(Documents, Export, _notifier).Execute();

            // With a single sheet the name has no _01 suffix, and no other .dwg file appears.
            Assert.Equal(new[] { "Bracket.dwg" }, Directory.GetFiles(_workspace.Folder, "*.dwg").Select(Path.GetFileName));
        }

        [Fact]
        public void Exports_WriteNothing_ForAnUnsavedDrawingOrAfterNo()
        {
            // This snapshot of the folder is compared at the end to show that neither refused
            // export added a file.
            string[] samples = Directory.GetFiles(_workspace.Folder);
            // A new, never-saved document becomes active, so the export refuses with MustBeSaved
            // before asking anything.
            _workspace.App.NewDocument(_workspace.PathOf("Bracket.SLDDRW"), 0, 0, 0);
            var refused = Assert.Throws<InvalidOperationException>(() => new UseCase_Drawing_ExportToPdf(Documents, Export, _notifier).Execute());
            Assert.Equal(Strings.Get("Common.MustBeSaved"), refused.Message);
            Assert.Empty(_notifier.Messages);

            OpenDrawing();
            // Both exports now get no, so two messages are recorded in all, one per export, and
            // nothing is written.
            _notifier.ConfirmAnswer = false;
            new UseCase_Drawing_ExportToPdf(Documents, Export, _notifier).Execute();
            new UseCase_Drawing_ExportToDwg(Documents, Export, _notifier).Execute();

            Assert.Equal(2, _notifier.Messages.Count);
            Assert.Equal(samples, Directory.GetFiles(_workspace.Folder));
        }

        [Fact]
        public void FlatPatternViews_MakeOneFlatViewPerSheetMetalBody_AboveTheSheet()
        {
            OpenDrawing();

            new UseCase_Drawing_CreateFlatPatternViews(Documents, Views, _notifier).Execute();

            Assert.Equal(new[] { Strings.Get("FlatViews.Success") }, _notifier.Messages);
            Dictionary<string, XElement> views = SavedViewsOfSheet1();
            // The new flat-pattern view is looked up by its saved name, and a count of 2 means it
            // is the only view added to Sheet1.
            XElement flat = views["Drawing View3"];
            Assert.Equal(2, views.Count);
            Assert.Equal("true", (string)flat.Attribute("flatPattern"));
            Assert.Equal("Bracket Plate", (string)flat.Attribute("bodies"));
            Assert.Equal("true", (string)flat.Attribute("bendNotes"));
            // Its bottom-left corner sits on the sheet's top edge at x = 0.
            Assert.Equal(0, Number(flat, "x") - Number(flat, "width") / 2, 4);
            Assert.Equal(SheetHeight, Number(flat, "y") - Number(flat, "height") / 2, 4);
        }

        [Fact]
        public void BodyViews_MakeOneViewPerCutListBody_ShowingOnlyItsBody_TurnedAQuarter_WithABalloon()
        {
            OpenDrawing();

            new UseCase_Drawing_CreateBodyViews(Documents, Views, _notifier).Execute();

            Assert.Equal(new[] { Strings.Get("BodyViews.Success") }, _notifier.Messages);
            XElement[] created = SavedViewsOfSheet1().Values.Where(v => (string)v.Attribute("name") != "Drawing View1").ToArray();
            // The order follows the cut-list bodies, and each view lists only its own body.
            Assert.Equal(new[] { "Bracket Plate", "Boss", "Tube" }, created.Select(v => (string)v.Attribute("bodies")));
            Assert.All(created, v => Assert.Equal(Math.PI / 2, Number(v, "angle"), 3));
            Assert.All(created, v => Assert.Single(v.Elements("balloon")));
            // Turned views are 0.1 wide and 0.3 high: packed from x = 0 with 0.01 between them, bottoms on the sheet's top edge.
            Assert.Equal(new[] { 0.05, 0.16, 0.27 }, created.Select(v => Math.Round(Number(v, "x"), 4)));
            // The centre y is SheetHeight plus half the 0.3 height, 0.297 + 0.15 = 0.447.
            Assert.All(created, v => Assert.Equal(SheetHeight + 0.15, Number(v, "y"), 4));
        }

        [Fact]
        public void ViewJobs_WithNoViewSelected_AskForAView_AndAddNothing()
        {
            // Clearing the selection leaves both view jobs with no view to work from.
            OpenDrawing().ClearSelection2(true);

            var flat = Assert.Throws<InvalidOperationException>(() => new UseCase_Drawing_CreateFlatPatternViews(Documents, Views, _notifier).Execute());
            var body = Assert.Throws<InvalidOperationException>(() => new UseCase_Drawing_CreateBodyViews(Documents, Views, _notifier).Execute());

            Assert.Equal(Strings.Get("FlatViews.SelectView"), flat.Message);
            // Both jobs refuse with the same FlatViews.SelectView text.
            Assert.Equal(Strings.Get("FlatViews.SelectView"), body.Message);
            // Only the sheet's original view remains after the save.
            Assert.Single(SavedViewsOfSheet1());
        }

        [Fact]
        public void FlatPatternViews_ForABodyWithoutFlatPattern_ReportThePartialResult()
        {
            // A cut-list folder holding a body named Tab is added to the part, giving two bodies
            // to flatten, and Tab is the one reported without a flat view.
            EditSample("Bracket.SLDPRT", part => part.Add(new XElement("feature", new XAttribute("name", "Cut-List-Item4"),
                new XAttribute("type", "CutListFolder"), new XAttribute("cutListType", "2"),
                new XElement("body", new XAttribute("name", "Tab"), new XAttribute("features", "Base-Flange1")))));
            OpenDrawing();

            new UseCase_Drawing_CreateFlatPatternViews(Documents, Views, _notifier).Execute();

            // The expected message joins, with blank lines between them, the partial count
            // formatted with 1 and 2, the failed-bodies header, one line per failed body, and the
            // hint.
            Assert.Equal(Strings.Format("FlatViews.Partial", 1, 2) + "\n\n" + Strings.Get("FlatViews.FailedBodies") + "\n"
                + Strings.Format("FlatViews.ViewNotCreated", "Tab") + "\n\n" + Strings.Get("FlatViews.Hint"), _notifier.Messages.Single());
            // The one flat view that was created is still saved, beside the original view.
            Assert.Equal(2, SavedViewsOfSheet1().Count);
        }

        [Fact]
        public void BodyViews_ReportPartialAndNoneCreated_WithTheFailedBodies()
        {
            OpenDrawing();
            var failed = new[] { "Tube: failed" };

            // FixedViewGateway returns the set results (3, 2) and then (3, 0) with the same
            // failure line, so both reporting branches run through the real use case.
            new UseCase_Drawing_CreateBodyViews(Documents, new FixedViewGateway(new CreateBodyViewsResult(3, 2, failed)), _notifier).Execute();
            new UseCase_Drawing_CreateBodyViews(Documents, new FixedViewGateway(new CreateBodyViewsResult(3, 0, failed)), _notifier).Execute();

            Assert.Equal(new[]
            {
                Strings.Format("BodyViews.Partial", 2, 3) + "\n\n" + Strings.Get("FlatViews.FailedBodies") + "\nTube: failed",
                Strings.Format("BodyViews.NoneCreated", 3) + "\n\nTube: failed",
            }, _notifier.Messages);
        }

        /// <summary>Returns a set body-view result, for the messages no run on the sample gives.</summary>
        private sealed class FixedViewGateway : IDrawingViewGateway
        {
            private readonly CreateBodyViewsResult _result;

            public FixedViewGateway(CreateBodyViewsResult result)
            {
                _result = result;
            }

            /// <summary>
            /// The body-view tests never call this member, so it throws instead of returning a
            /// result.
            /// </summary>
            public CreateFlatPatternViewsResult CreateFlatPatternViewsFromSelectedView() => throw new NotSupportedException();

            public CreateBodyViewsResult CreateBodyViewsFromSelectedView() => _result;
        }
    }
}
