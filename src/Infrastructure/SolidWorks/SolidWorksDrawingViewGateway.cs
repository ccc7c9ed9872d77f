/*
 * Creates one drawing view per cut-list body of the part shown in the first selected drawing view:
 * either sheet-metal flat patterns, or model views that are then handed to IsolateBodies and
 * ballooned. Both public methods check the active drawing and the selection, collect bodies by
 * walking the part's cut-list folders, and create views while the drawing's feature and
 * configuration trees are switched off. Views are first dropped at a stepped X on a fixed Y, then
 * moved into a left-to-right row resting on the sheet's top edge. Each body that gets no view
 * produces a localized message in the result, alongside the body and view counts.
 */
using System;
using System.Collections.Generic;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Domain.Ports;
using LORLETIA.ProjectAssistant.Localization;
using SldWorks;
using SwConst;

namespace LORLETIA.ProjectAssistant.Infrastructure.SolidWorks
{
    public sealed partial class SolidWorksDrawingViewGateway : IDrawingViewGateway
    {
        /// <summary>
        /// Positions are in meters on the sheet. Each new view is first dropped at Y 0.2 and 0.05
        /// to the right of the previous attempt. PlaceViewsAboveSheet later leaves a 0.01 gap
        /// between neighbouring outlines.
        /// </summary>
        private const double ViewPositionY = 0.2;
        private const double ViewPositionOffsetX = 0.05;
        private const double ViewGapX = 0.01;
        private const string CutListFolderTypeName = "CutListFolder";

        private readonly ISldWorks _solidWorks;

        public SolidWorksDrawingViewGateway(ISldWorks solidWorks)
        {
            if (solidWorks == null)
            {
                throw new ArgumentNullException("solidWorks");
            }

            _solidWorks = solidWorks;
        }

        public CreateFlatPatternViewsResult CreateFlatPatternViewsFromSelectedView()
        {
            // The active document must be a drawing; any other document type, or no document at
            // all, stops the command before anything changes.
            DrawingDoc swDrawing = _solidWorks.ActiveDoc as DrawingDoc;
            if (swDrawing == null)
            {
                throw new InvalidOperationException(Strings.Get("Common.MustBeDrawing"));
            }

            ModelDoc2 swDrawingModel = (ModelDoc2)swDrawing;
            SelectionMgr selectionMgr = (SelectionMgr)swDrawingModel.SelectionManager;
            // Only the first selected object (index 1, any selection mark) is inspected, and it
            // must be a drawing view.
            if (selectionMgr.GetSelectedObjectType3(1, -1) != (int)swSelectType_e.swSelDRAWINGVIEWS)
            {
                throw new InvalidOperationException(Strings.Get("FlatViews.SelectView"));
            }

            View swSelView = (View)selectionMgr.GetSelectedObject6(1, -1);
            ModelDoc2 swPartModel = swSelView.ReferencedDocument as ModelDoc2;
            if (swPartModel == null)
            {
                throw new InvalidOperationException(Strings.Get("FlatViews.NoReferencedPart"));
            }

            string modelPath = swPartModel.GetPathName();
            // Only bodies from sheet-metal cut lists are collected here; an empty list gives a
            // result with zero views and no failures.
            List<Body2> bodies = FindSheetMetalCutListBodies(swPartModel);

            List<string> failedBodyNames = new List<string>();
            // The trees are switched off while views are added and restored in the finally block,
            // so they come back on even when view creation throws.
            swDrawingModel.FeatureManager.EnableFeatureTree = false;
            swDrawingModel.FeatureManager.EnableFeatureTreeWindow = false;
            swDrawingModel.ConfigurationManager.EnableConfigurationTree = false;

            List<BodyView> views;
            try
            {
                views = CreateFlatViewsFromBodies(swDrawing, swPartModel, modelPath, bodies, failedBodyNames);
                PlaceViewsAboveSheet(swDrawing, swDrawingModel, views);
            }
            finally
            {
                swDrawingModel.FeatureManager.EnableFeatureTree = true;
                swDrawingModel.FeatureManager.EnableFeatureTreeWindow = true;
                swDrawingModel.ConfigurationManager.EnableConfigurationTree = true;
            }

            return new CreateFlatPatternViewsResult(bodies.Count, views.Count, failedBodyNames);
        }

        /// <summary>
        /// Brings the part window to the front, turns it to the named standard view and zooms to
        /// fit. The drawing must be reactivated afterwards.
        /// </summary>
        private void SetPartStandardView(ModelDoc2 swPartModel, string viewName, int standardView)
        {
            int errors = 0;
            _solidWorks.ActivateDoc2(swPartModel.GetTitle(), false, ref errors);
            swPartModel.ShowNamedView2(viewName, standardView);
            swPartModel.ViewZoomtofit2();
        }

        private void ActivateDrawing(ModelDoc2 swModel)
        {
            int errors = 0;
            _solidWorks.ActivateDoc2(swModel.GetTitle(), false, ref errors);
        }

        /// <summary>
        /// Switches to the part, selects one body at a time and asks the drawing for a flat-pattern
        /// view of the model. A localized message is recorded for each body that is skipped, and
        /// only real flat-pattern views are returned. The drawing is active again on exit.
        /// </summary>
        private List<BodyView> CreateFlatViewsFromBodies(
            DrawingDoc swDrawing,
            ModelDoc2 swPartModel,
            string modelPath,
            List<Body2> bodies,
            List<string> failedBodyNames)
        {
            List<BodyView> views = new List<BodyView>();
            string partTitle = swPartModel.GetTitle();
            string drawingTitle = ((ModelDoc2)swDrawing).GetTitle();
            // The X step is taken only after a body was selected. For example, three bodies where
            // the second cannot be selected are dropped at X 0 and 0.05.
            double viewPositionX = 0;

            foreach (Body2 body in bodies)
            {
                int errors = 0;
                // The part must be active for the body selection, and the previous selection is
                // cleared so that only this body is selected when the view is created.
                _solidWorks.ActivateDoc2(partTitle, false, ref errors);
                swPartModel.ClearSelection2(true);

                if (!body.Select2(false, null))
                {
                    failedBodyNames.Add(Strings.Format("FlatViews.ViewNotSelected", body.Name));
                    continue;
                }

                View newFlat = swDrawing.CreateFlatPatternViewFromModelView3(
                    modelPath,
                    "",
                    viewPositionX,
                    ViewPositionY,
                    0,
                    false,
                    false);

                swPartModel.ClearSelection2(true);
                viewPositionX += ViewPositionOffsetX;

                if (newFlat == null)
                {
                    failedBodyNames.Add(Strings.Format("FlatViews.ViewNotCreated", body.Name));
                    continue;
                }

                if (!newFlat.IsFlatPatternView())
                {
                    failedBodyNames.Add(Strings.Format("FlatViews.NotFlatPattern", body.Name));
                    continue;
                }

                newFlat.ShowSheetMetalBendNotes = true;
                views.Add(new BodyView(body, newFlat));
            }

            int activateErrors = 0;
            _solidWorks.ActivateDoc2(drawingTitle, false, ref activateErrors);
            return views;
        }

        /// <summary>
        /// Creates a model view for each cut-list body of any type, passes the views through
        /// IsolateBodies, lines them up above the sheet and then gives each kept view an
        /// item-number balloon.
        /// </summary>
        public CreateBodyViewsResult CreateBodyViewsFromSelectedView()
        {
            DrawingDoc swDrawing = _solidWorks.ActiveDoc as DrawingDoc;
            if (swDrawing == null)
            {
                throw new InvalidOperationException(Strings.Get("Common.MustBeDrawing"));
            }

            ModelDoc2 swDrawingModel = (ModelDoc2)swDrawing;
            ModelDoc2 swPart = GetPartOfSelectedView(swDrawingModel);
            string modelPath = swPart.GetPathName();
            List<Body2> bodies = FindCutListBodies(swPart, sheetMetalOnly: false);
            List<string> failedBodyNames = new List<string>();

            swDrawingModel.FeatureManager.EnableFeatureTree = false;
            swDrawingModel.FeatureManager.EnableFeatureTreeWindow = false;
            swDrawingModel.ConfigurationManager.EnableConfigurationTree = false;

            List<BodyView> views;
            try
            {
                // The part is turned to its front view before views are created from the model,
                // then the drawing is made active again for CreateViews.
                SetPartStandardView(swPart, "*Front", (int)swStandardViews_e.swFrontView);
                ActivateDrawing(swDrawingModel);

                views = CreateViews(swDrawing, modelPath, bodies, failedBodyNames);
                // IsolateBodies receives the same failure list, and its returned list replaces the
                // created views, so only those views are placed and ballooned.
                views = IsolateBodies(views, failedBodyNames);
                PlaceViewsAboveSheet(swDrawing, swDrawingModel, views);
            }
            finally
            {
                swDrawingModel.FeatureManager.EnableFeatureTree = true;
                swDrawingModel.FeatureManager.EnableFeatureTreeWindow = true;
                swDrawingModel.ConfigurationManager.EnableConfigurationTree = true;
            }

            SetPartStandardView(swPart, "*Isometric", (int)swStandardViews_e.swIsometricView);
            ActivateDrawing(swDrawingModel);
            AddItemBalloonsToViews(swDrawingModel, views);

            return new CreateBodyViewsResult(bodies.Count, views.Count, failedBodyNames);
        }

        /// <summary>
        /// Throws unless the first selected object is a drawing view whose referenced document is a
        /// model, and returns that model.
        /// </summary>
        private static ModelDoc2 GetPartOfSelectedView(ModelDoc2 swModel)
        {
            SelectionMgr selectionMgr = (SelectionMgr)swModel.SelectionManager;
            if (selectionMgr.GetSelectedObjectType3(1, -1) != (int)swSelectType_e.swSelDRAWINGVIEWS)
            {
                throw new InvalidOperationException(Strings.Get("FlatViews.SelectView"));
            }

            View swSelView = (View)selectionMgr.GetSelectedObject6(1, -1);
            ModelDoc2 swPart = swSelView.ReferencedDocument as ModelDoc2;
            if (swPart == null)
            {
                throw new InvalidOperationException(Strings.Get("FlatViews.NoReferencedPart"));
            }

            return swPart;
        }

        /// <summary>
        /// For each view, selects the first visible edge inside that view, using select data bound
        /// to the view, and inserts a circular, tightly fitted BOM balloon showing the item number.
        /// A view with no visible edges, or whose edge cannot be selected, gets no balloon and no
        /// failure message.
        /// </summary>
        private static void AddItemBalloonsToViews(ModelDoc2 swModel, List<BodyView> views)
        {
            SelectionMgr selMgr = (SelectionMgr)swModel.SelectionManager;

            foreach (BodyView bodyView in views)
            {
                object[] edges = bodyView.View.GetVisibleEntities2(null, (int)swViewEntityType_e.swViewEntityType_Edge) as object[];
                if (edges == null || edges.Length == 0)
                {
                    continue;
                }

                Entity edge = (Entity)edges[0];
                swModel.ClearSelection2(true);

                SelectData selectData = selMgr.CreateSelectData();
                selectData.View = bodyView.View;
                if (!edge.Select4(false, selectData))
                {
                    continue;
                }

                BalloonOptions opts = swModel.Extension.CreateBalloonOptions();
                opts.Style = (int)swBalloonStyle_e.swBS_Circular;
                opts.Size = (int)swBalloonFit_e.swBF_Tight;
                opts.UpperTextContent = (int)swBalloonTextContent_e.swBalloonTextItemNumber;
                opts.UpperText = "";
                opts.LowerTextContent = (int)swBalloonTextContent_e.swBalloonTextCustom;
                opts.LowerText = "";
                opts.ShowQuantity = false;
                swModel.Extension.InsertBOMBalloon2(opts);
            }

            swModel.ClearSelection2(true);
        }

        /// <summary>
        /// Moves every view so that the bottom-left corner of its outline sits on the top edge of
        /// the current sheet, placing the views left to right in one row, and then rebuilds the
        /// drawing. An empty list changes nothing.
        /// </summary>
        private static void PlaceViewsAboveSheet(DrawingDoc swDrawing, ModelDoc2 swModel, List<BodyView> views)
        {
            if (views.Count == 0)
            {
                return;
            }

            Sheet swSheet = swDrawing.GetCurrentSheet();
            double[] sheetProps = (double[])swSheet.GetProperties2();
            // Index 6 of the sheet properties is read as the sheet height, which becomes the Y of
            // every view's outline bottom.
            double sheetHeight = sheetProps[6];

            double left = 0;
            foreach (BodyView bodyView in views)
            {
                View swView = bodyView.View;
                double[] outline = (double[])swView.GetOutline();
                // SW format of the returned value is [x_bottom_left, y_bottom_left, x_top_right, y_top_right]
                double width = outline[2] - outline[0];
                double[] pos = (double[])swView.Position;
                // The outline's shift is added to the view position. For example, outline [0.10,
                // 0.05, 0.18, 0.12] with left 0 and height 0.297 gives offsets -0.10 and 0.247,
                // width 0.08 and a next left of 0.09.
                double offsetX = left - outline[0];
                double offsetY = sheetHeight - outline[1];
                swView.Position = new double[] { pos[0] + offsetX, pos[1] + offsetY };

                left += width + ViewGapX;
            }

            swModel.EditRebuild3();
        }

        /// <summary>
        /// Creates one model view of the part per body, stepping X by 0.05 on every attempt,
        /// including failed ones. A null view is reported and skipped, and each kept view is paired
        /// with its body.
        /// </summary>
        private static List<BodyView> CreateViews(
            DrawingDoc swDrawing,
            string modelPath,
            List<Body2> bodies,
            List<string> failedBodyNames)
        {
            List<BodyView> views = new List<BodyView>();
            double viewPositionX = 0;

            foreach (Body2 body in bodies)
            {
                View swView = swDrawing.CreateDrawViewFromModelView3(
                    modelPath,
                    "",
                    viewPositionX,
                    ViewPositionY,
                    0);
                viewPositionX += ViewPositionOffsetX;

                if (swView == null)
                {
                    failedBodyNames.Add(Strings.Format("FlatViews.ViewNotCreated", body.Name));
                    continue;
                }

                views.Add(new BodyView(body, swView));
            }

            return views;
        }

        private static List<Body2> FindSheetMetalCutListBodies(ModelDoc2 partModel)
        {
            return FindCutListBodies(partModel, sheetMetalOnly: true);
        }

        /// <summary>
        /// Walks the part's feature list from FirstFeature through GetNextFeature and collects
        /// bodies from cut-list folders, limited to sheet-metal cut lists when requested.
        /// </summary>
        private static List<Body2> FindCutListBodies(ModelDoc2 partModel, bool sheetMetalOnly)
        {
            var bodies = new List<Body2>();
            dynamic nextFeature = partModel.FirstFeature();

            while (nextFeature != null)
            {
                Feature feature = (Feature)nextFeature;
                if (string.Equals(feature.GetTypeName2(), CutListFolderTypeName, StringComparison.OrdinalIgnoreCase))
                {
                    BodyFolder bodyFolder = feature.GetSpecificFeature2() as BodyFolder;
                    if (bodyFolder != null
                        && (!sheetMetalOnly || bodyFolder.GetCutListType() == (int)swCutListType_e.swSheetmetalCutlist))
                    {
                        object[] cutListBodies = bodyFolder.GetBodies() as object[];
                        // Only the first body of each folder is kept, so a folder grouping three
                        // identical bodies yields one entry and one view; empty folders add
                        // nothing.
                        if (cutListBodies != null && cutListBodies.Length > 0 && cutListBodies[0] is Body2 body)
                        {
                            bodies.Add(body);
                        }
                    }
                }

                nextFeature = feature.GetNextFeature();
            }

            return bodies;
        }

        /// <summary>
        /// Keeps a created drawing view together with the cut-list body it was made for.
        /// </summary>
        private sealed class BodyView
        {
            public BodyView(Body2 body, View view)
            {
                Body = body;
                View = view;
            }

            public Body2 Body { get; }
            public View View { get; }
        }
    }
}
