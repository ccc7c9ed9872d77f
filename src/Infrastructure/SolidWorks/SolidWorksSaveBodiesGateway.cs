/*
 * Turns each non-empty cut-list folder of the part behind one selected assembly component into its
 * own part file, then inserts those parts back into the assembly at the source component's
 * placement. In the usual flow GetSelectedComponentSource runs first: it checks the selection,
 * remembers the assembly and component in fields and lists the folders in the order later calls
 * index them; highlighting and restoring work only on that remembered selection. SaveBodies makes
 * one part per plan item from a resolved part template and saves it beside the source part.
 * Failures per item, during creation or insertion, are returned in the result instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Domain.Ports;
using LORLETIA.ProjectAssistant.Localization;
using SldWorks;
using SwConst;

namespace LORLETIA.ProjectAssistant.Infrastructure.SolidWorks
{
    public sealed class SolidWorksSaveBodiesGateway : ISaveBodiesGateway
    {
        /// <summary>
        /// Appended to each plan item's part name to build the saved file name.
        /// </summary>
        private const string PartExtension = ".SLDPRT";
        /// <summary>
        /// Handed unchanged to InsertPart3 as its option flags each time the source part is brought
        /// into a new document.
        /// </summary>
        private const int InsertPartOptions = 796801;

        private readonly ISldWorks _solidWorks;

        // Selection remembered for highlight and restore operations.
        private ModelDoc2 _assemblyModel;
        /// <summary>
        /// Both fields are assigned only in GetSelectedComponentSource and are not reset, so later
        /// highlight, restore and save calls keep using that selection even if the user changes it
        /// in SolidWorks in between.
        /// </summary>
        private Component2 _sourceComponent;

        public SolidWorksSaveBodiesGateway(ISldWorks solidWorks)
        {
            // Rejecting null here lets every later call use _solidWorks without its own check.
            if (solidWorks == null)
            {
                throw new ArgumentNullException(nameof(solidWorks));
            }

            _solidWorks = solidWorks;
        }

        /// <summary>
        /// Counts distinct components touched by the selection, so a face and an edge of the same
        /// component count once; throws through GetActiveAssembly when the active document isn't an
        /// assembly.
        /// </summary>
        public int GetSelectedComponentCount()
        {
            ModelDoc2 assemblyModel = GetActiveAssembly();
            IReadOnlyList<Component2> selected = GetSelectedComponents(assemblyModel.ISelectionManager);
            return selected.Count;
        }

        /// <summary>
        /// Describes the single selected component for the caller before saving: name, path,
        /// folder, lightweight flag, solid body count and the non-empty cut-list folders with each
        /// one's first body name.
        /// </summary>
        public SaveBodiesSource GetSelectedComponentSource()
        {
            ModelDoc2 assemblyModel = GetActiveAssembly();
            Component2 component = GetSingleSelectedComponent(assemblyModel);

            // Remember the selection for highlight and restore operations.
            _assemblyModel = assemblyModel;
            _sourceComponent = component;

            bool lightweight = IsLightweight(component);
            string sourcePath = component.GetPathName() ?? string.Empty;
            // A component without a saved path gets an empty path and directory rather than a null
            // from GetDirectoryName.
            string baseDirectory = string.IsNullOrWhiteSpace(sourcePath)
                ? string.Empty
                : (Path.GetDirectoryName(sourcePath) ?? string.Empty);

            ModelDoc2 componentModel = component.GetModelDoc2() as ModelDoc2;
            // A lightweight or unloaded component exposes no part document; return an
            // empty source marked as lightweight.
            if (lightweight || componentModel == null)
            {
                return new SaveBodiesSource(
                    component.Name2,
                    sourcePath,
                    baseDirectory,
                    true,
                    0,
                    new List<SaveBodiesCutListEntry>());
            }

            // A loaded model that isn't a part, such as a sub-assembly component, holds no
            // cut-list bodies of its own, so it is rejected.
            PartDoc partDoc = componentModel as PartDoc;
            if (partDoc == null)
            {
                throw new InvalidOperationException(Strings.Get("SaveBodies.NotAPart"));
            }

            // The entries come from CollectCutListFolders, so their positions are the same indexes
            // HighlightCutListFolder and SaveBodies use later.
            return new SaveBodiesSource(
                component.Name2,
                sourcePath,
                baseDirectory,
                false,
                CountSolidBodies(partDoc),
                CollectCutListEntries(componentModel));
        }

        /// <summary>
        /// Selects, inside the assembly, the first body of the non-empty cut-list folder at the
        /// given zero-based position, matching the order of the entries from
        /// GetSelectedComponentSource; a missing selection, an unloaded model or an out-of-range
        /// index does nothing.
        /// </summary>
        public void HighlightCutListFolder(int cutListFolderIndex)
        {
            try
            {
                if (_assemblyModel == null || _sourceComponent == null)
                {
                    return;
                }

                ModelDoc2 componentModel = _sourceComponent.GetModelDoc2() as ModelDoc2;
                if (componentModel == null)
                {
                    return;
                }

                // Folders are collected again on each call, so the index is checked against the
                // part's current feature tree.
                List<Feature> cutListFolders = CollectCutListFolders(componentModel);
                if (cutListFolderIndex < 0 || cutListFolderIndex >= cutListFolders.Count)
                {
                    return;
                }

                BodyFolder cutListFolder = cutListFolders[cutListFolderIndex].GetSpecificFeature2() as BodyFolder;
                Body2 body = GetFirstBody(cutListFolder);
                if (body == null)
                {
                    return;
                }

                // Locate the matching body on the component instance so it can be
                // selected inside the assembly.
                Body2 componentBody = FindComponentBodyByName(_sourceComponent, body.Name);
                if (componentBody == null)
                {
                    return;
                }

                // The old selection is cleared first and Select2 is called without appending, so
                // only this one body ends up highlighted.
                _assemblyModel.ClearSelection2(true);
                SelectData selData = (SelectData)_assemblyModel.ISelectionManager.CreateSelectData();
                componentBody.Select2(false, selData);
                _assemblyModel.GraphicsRedraw2();
            }
            catch (Exception)
            {
                // Highlight is a best-effort preview; ignore failures so the main save flow is unaffected.
            }
        }

        /// <summary>
        /// Makes the remembered component the only selection again, for instance after a folder
        /// highlight replaced it with a body.
        /// </summary>
        public void RestoreComponentSelection()
        {
            try
            {
                if (_assemblyModel == null || _sourceComponent == null)
                {
                    return;
                }

                _assemblyModel.ClearSelection2(true);
                _sourceComponent.Select4(false, null, false);
                _assemblyModel.GraphicsRedraw2();
            }
            catch (Exception)
            {
                // Best effort.
            }
        }

        /// <summary>
        /// Matches by exact, case-sensitive name and returns the first hit; null when the component
        /// has no solid bodies or the call throws.
        /// </summary>
        private static Body2 FindComponentBodyByName(Component2 component, string bodyName)
        {
            object raw;
            try
            {
                // Bodies obtained from a component instance expose Body2.Select2,
                // so they can be highlighted inside the assembly.
                raw = component.GetBodies2((int)swBodyType_e.swSolidBody);
            }
            catch (Exception)
            {
                return null;
            }

            if (raw == null)
            {
                return null;
            }

            foreach (object item in (object[])raw)
            {
                Body2 body = item as Body2;
                if (body != null && string.Equals(body.Name, bodyName, StringComparison.Ordinal))
                {
                    return body;
                }
            }

            return null;
        }

        /// <summary>
        /// Runs the whole save: one new part per plan item, then insertion of every part that was
        /// created, with failures collected rather than stopping the run.
        /// </summary>
        public SaveBodiesResult SaveBodies(IReadOnlyList<SaveBodiesPlanItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            if (items.Count == 0)
            {
                throw new ArgumentException("No parts to create.", nameof(items));
            }

            // The remembered assembly and component take priority; only when
            // GetSelectedComponentSource was never called does the method fall back to the active
            // assembly and its single selection.
            ModelDoc2 assemblyModel = _assemblyModel ?? GetActiveAssembly();
            Component2 selectedComponent = _sourceComponent ?? GetSingleSelectedComponent(assemblyModel);

            AssemblyDoc assemblyDoc = assemblyModel as AssemblyDoc;
            if (assemblyDoc == null)
            {
                throw new InvalidOperationException(Strings.Get("SaveBodies.NotAnAssembly"));
            }

            string assemblyTitle = assemblyModel.GetTitle();
            string assemblyPath = assemblyModel.GetPathName();
            string sourcePartPath = selectedComponent.GetPathName();
            // Read once before any new document is opened, so every inserted part gets the same
            // placement as the source component.
            MathTransform sourceTransform = selectedComponent.Transform2;
            // New parts are written next to the source part: for a source at folder\frame.sldprt
            // and a plan item named Leg the target is folder\Leg.SLDPRT.
            string outputDirectory = Path.GetDirectoryName(sourcePartPath);

            List<SaveBodiesFailure> failures = new List<SaveBodiesFailure>();
            List<string> createdPartPaths = new List<string>();

            try
            {
                string templatePath = ResolvePartTemplatePath();

                // The loop index doubles as the cut-list folder index, so items[i] must describe
                // the i-th entry from GetSelectedComponentSource; a failing item is recorded and
                // the next one still runs.
                for (int i = 0; i < items.Count; i++)
                {
                    string targetPath = Path.Combine(outputDirectory, items[i].PartName + PartExtension);
                    try
                    {
                        CreatePartForCutListFolder(templatePath, sourcePartPath, i, targetPath);
                        createdPartPaths.Add(targetPath);
                    }
                    catch (Exception ex)
                    {
                        failures.Add(new SaveBodiesFailure(items[i].PartName, ex.Message));
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when no template can be resolved or an error escapes the per-item
                // handling; parts already saved stay in createdPartPaths and are still inserted
                // below.
                failures.Add(new SaveBodiesFailure(
                    Strings.Get("SaveBodies.CreationInterrupted"),
                    ex.Message + " " + Strings.Get("SaveBodies.SavedPartsStillInserted")));
            }

            int importedCount = 0;
            // Insertion runs even when some or all creations failed; with nothing created
            // InsertIntoAssembly returns 0 at once.
            try
            {
                importedCount = InsertIntoAssembly(
                    assemblyModel, assemblyDoc, assemblyPath, assemblyTitle,
                    createdPartPaths, sourceTransform, failures);
            }
            catch (Exception ex)
            {
                failures.Add(new SaveBodiesFailure(Strings.Get("SaveBodies.InsertionStep"), ex.Message));
            }

            // Reports requested, created and inserted counts: 4 items with one save failure and
            // one insertion failure give 4, 3, 2 and two failures.
            return new SaveBodiesResult(items.Count, createdPartPaths.Count, importedCount, failures);
        }

        /// <summary>
        /// Builds one part holding a single body of the source part: the whole source part goes
        /// into a fresh document, its cut list is refreshed so the folders exist, the folder's
        /// first body is selected and a Delete/Keep Body feature built from that selection leaves
        /// only it, after which the part is saved and closed.
        /// </summary>
        private void CreatePartForCutListFolder(
            string templatePath,
            string sourcePartPath,
            int cutListFolderIndex,
            string targetPath)
        {
            ModelDoc2 partModel = _solidWorks.NewDocument(templatePath, 0, 0, 0) as ModelDoc2;
            if (partModel == null)
            {
                throw new InvalidOperationException(Strings.Get("SaveBodies.CannotCreateDocument"));
            }

            try
            {
                PartDoc partDoc = partModel as PartDoc;
                if (partDoc == null)
                {
                    throw new InvalidOperationException(Strings.Get("SaveBodies.TemplateNotPart"));
                }

                Feature insertPartFeature = partDoc.InsertPart3(sourcePartPath, InsertPartOptions, null);
                if (insertPartFeature == null)
                {
                    throw new InvalidOperationException(Strings.Get("SaveBodies.InsertPartNoFeature"));
                }

                // Rebuilding first lets the inserted bodies exist before the cut list is updated
                // and its folders are read.
                partModel.EditRebuild3();
                UpdateCutList(partModel);

                // Folders are looked up in the new part, so the index relies on the inserted part
                // producing the same non-empty folders in the same order as the source part did.
                Body2 body = GetFirstBodyOfCutListFolder(partModel, cutListFolderIndex);
                partModel.ClearSelection2(true);
                if (!body.Select2(false, null))
                {
                    throw new InvalidOperationException(Strings.Get("SaveBodies.CannotSelectBody"));
                }

                // true asks the feature to keep the selected body and remove the rest; a null
                // return means no feature was created.
                if (partModel.FeatureManager.InsertDeleteBody2(true) == null)
                {
                    throw new InvalidOperationException(Strings.Get("SaveBodies.CannotCreateDeleteBody"));
                }

                SaveModelAs(partModel, targetPath);
            }
            finally
            {
                // The new document is closed whether saving succeeded or threw, so a failed item
                // leaves no open document behind.
                CloseDocumentQuietly(partModel);
            }
        }

        /// <summary>
        /// Returns the first candidate naming an existing file, trying the application's default
        /// part template, then the preference value, then the configured template folders; throws
        /// NoPartTemplate when none works.
        /// </summary>
        private string ResolvePartTemplatePath()
        {
            string templatePath = _solidWorks.GetDocumentTemplate(
                (int)swDocumentTypes_e.swDocPART,
                string.Empty,
                0,
                0,
                0);

            if (IsUsableTemplate(templatePath))
            {
                return templatePath;
            }

            // Fallback: the default part template from the user preferences.
            templatePath = _solidWorks.GetUserPreferenceStringValue(
                (int)swUserPreferenceStringValue_e.swDefaultTemplatePart);
            if (IsUsableTemplate(templatePath))
            {
                return templatePath;
            }

            // Last resort: search the document template folders for any part template.
            string folders = _solidWorks.GetUserPreferenceStringValue(
                (int)swUserPreferenceStringValue_e.swFileLocationsDocumentTemplates);
            if (!string.IsNullOrWhiteSpace(folders))
            {
                // The preference holds several folders separated by semicolons; each is trimmed
                // and searched in order, and the first folder holding any template wins.
                string[] paths = folders.Split(new[] { ';' });
                foreach (string rawPath in paths)
                {
                    string candidate = FindFirstPartTemplate(rawPath.Trim());
                    if (candidate != null)
                    {
                        return candidate;
                    }
                }
            }

            throw new InvalidOperationException(Strings.Get("SaveBodies.NoPartTemplate"));
        }

        private static bool IsUsableTemplate(string templatePath)
        {
            return !string.IsNullOrWhiteSpace(templatePath) && File.Exists(templatePath);
        }

        private static string FindFirstPartTemplate(string folderPath)
        {
            if (string.IsNullOrWhiteSpace(folderPath) || !Directory.Exists(folderPath))
            {
                return null;
            }

            try
            {
                // Subfolders are searched too; sorting the full paths case-insensitively makes the
                // pick independent of the file system's enumeration order.
                string[] candidates = Directory.GetFiles(folderPath, "*.prtdot", SearchOption.AllDirectories);
                if (candidates.Length == 0)
                {
                    return null;
                }

                Array.Sort(candidates, StringComparer.OrdinalIgnoreCase);
                return candidates[0];
            }
            catch (Exception)
            {
                // An unreadable folder yields null so the caller moves on to the next folder.
                return null;
            }
        }

        /// <summary>
        /// Inserts each created part with the source placement and counts successes, then rebuilds,
        /// closes the parts it opened and reactivates the assembly; failures are appended to the
        /// shared list.
        /// </summary>
        private int InsertIntoAssembly(
            ModelDoc2 assemblyModel,
            AssemblyDoc assemblyDoc,
            string assemblyPath,
            string assemblyTitle,
            IReadOnlyList<string> partPaths,
            MathTransform sourceTransform,
            List<SaveBodiesFailure> failures)
        {
            if (partPaths.Count == 0)
            {
                return 0;
            }

            // Open the new parts silently; the assembly is activated again afterwards.
            List<string> openedPartTitles = new List<string>();
            foreach (string partPath in partPaths)
            {
                // Only titles of parts that actually opened are kept, so the close step later
                // touches no other document.
                string title = OpenQuietly(partPath);
                if (!string.IsNullOrWhiteSpace(title))
                {
                    openedPartTitles.Add(title);
                }
            }

            ActivateQuietly(assemblyPath, assemblyTitle);
            // Captured after activation and put into each insertion failure message, so the user
            // can see which document was active when the insert failed.
            string activeTitle = GetActiveDocumentTitle();

            int importedCount = 0;
            foreach (string partPath in partPaths)
            {
                try
                {
                    InsertComponent(assemblyModel, assemblyDoc, partPath, sourceTransform);
                    importedCount++;
                }
                catch (Exception ex)
                {
                    failures.Add(new SaveBodiesFailure(
                        Path.GetFileNameWithoutExtension(partPath),
                        Strings.Format("SaveBodies.NotInserted", ex.Message, activeTitle)));
                }
            }

            try
            {
                assemblyDoc.EditRebuild();
            }
            catch (Exception)
            {
                // Best effort: a failed rebuild should not hide the insertion results.
            }

            // Close only the parts opened here, never the assembly itself.
            foreach (string title in openedPartTitles)
            {
                CloseDocumentQuietly(title);
            }

            // Closing the parts can change the active document, so the assembly is activated once
            // more.
            ActivateQuietly(assemblyPath, assemblyTitle);
            return importedCount;
        }

        /// <summary>
        /// Gives a displayable name for the active document, with localized placeholders when there
        /// is none or reading it throws.
        /// </summary>
        private string GetActiveDocumentTitle()
        {
            try
            {
                ModelDoc2 model = _solidWorks.ActiveDoc as ModelDoc2;
                return model == null ? Strings.Get("SaveBodies.None") : model.GetTitle();
            }
            catch (Exception)
            {
                return Strings.Get("SaveBodies.Unknown");
            }
        }

        /// <summary>
        /// Returns the opened document's title, or an empty string when opening returns null or
        /// throws; the error and warning codes are not used.
        /// </summary>
        private string OpenQuietly(string partPath)
        {
            int errors = 0;
            int warnings = 0;
            try
            {
                ModelDoc2 doc = _solidWorks.OpenDoc6(
                    partPath,
                    (int)swDocumentTypes_e.swDocPART,
                    (int)swOpenDocOptions_e.swOpenDocOptions_Silent,
                    string.Empty,
                    ref errors,
                    ref warnings);
                return doc == null ? string.Empty : doc.GetTitle();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Activates by full path first and falls back to the window title when the path is blank
        /// or that activation returns null; exceptions are swallowed.
        /// </summary>
        private void ActivateQuietly(string assemblyPath, string assemblyTitle)
        {
            int errors = 0;
            try
            {
                bool activated = !string.IsNullOrWhiteSpace(assemblyPath) &&
                    _solidWorks.ActivateDoc3(assemblyPath, true, 0, ref errors) != null;

                if (!activated && !string.IsNullOrWhiteSpace(assemblyTitle))
                {
                    _solidWorks.ActivateDoc3(assemblyTitle, true, 0, ref errors);
                }
            }
            catch (Exception)
            {
                // The assembly may still be active; continue.
            }
        }

        /// <summary>
        /// Adds the part at the origin in its current configuration, moves it onto the source
        /// component's transform and fixes it in place; throws when AddComponent5 returns null.
        /// </summary>
        private static void InsertComponent(
            ModelDoc2 assemblyModel,
            AssemblyDoc assemblyDoc,
            string partPath,
            MathTransform sourceTransform)
        {
            Component2 inserted = assemblyDoc.AddComponent5(
                partPath,
                (int)swAddComponentConfigOptions_e.swAddComponentConfigOptions_CurrentSelectedConfig,
                string.Empty,
                false,
                string.Empty,
                0,
                0,
                0);

            if (inserted == null)
            {
                throw new InvalidOperationException(Strings.Get("SaveBodies.AddComponentFailed"));
            }

            if (sourceTransform != null)
            {
                inserted.Transform2 = sourceTransform;
            }

            // FixComponent acts on the current selection, so the new component is made the only
            // selected item first; the final clear leaves nothing selected.
            assemblyModel.ClearSelection2(true);
            inserted.Select4(false, null, false);
            assemblyDoc.FixComponent();
            assemblyModel.ClearSelection2(true);
        }

        /// <summary>
        /// Walks the features from FirstFeature via GetNextFeature and keeps cut-list folders with
        /// at least one body; dropping empty ones defines the zero-based indexes used across this
        /// class, e.g. folders A (empty), B, C give B=0 and C=1.
        /// </summary>
        private static List<Feature> CollectCutListFolders(ModelDoc2 partModel)
        {
            List<Feature> cutListFolders = new List<Feature>();
            Feature feature = partModel.FirstFeature() as Feature;

            while (feature != null)
            {
                if (string.Equals(feature.GetTypeName2(), "CutListFolder", StringComparison.OrdinalIgnoreCase))
                {
                    BodyFolder cutListFolder = feature.GetSpecificFeature2() as BodyFolder;
                    if (GetFirstBody(cutListFolder) != null)
                    {
                        cutListFolders.Add(feature);
                    }
                }

                feature = feature.GetNextFeature() as Feature;
            }

            return cutListFolders;
        }

        private static IReadOnlyList<SaveBodiesCutListEntry> CollectCutListEntries(ModelDoc2 partModel)
        {
            List<SaveBodiesCutListEntry> entries = new List<SaveBodiesCutListEntry>();
            foreach (Feature cutListFeature in CollectCutListFolders(partModel))
            {
                BodyFolder cutListFolder = cutListFeature.GetSpecificFeature2() as BodyFolder;
                Body2 body = GetFirstBody(cutListFolder);
                // body is non-null here because CollectCutListFolders keeps only folders that have
                // a first body.
                entries.Add(new SaveBodiesCutListEntry(cutListFeature.Name, body.Name));
            }

            return entries;
        }

        /// <summary>
        /// Resolves a folder index in a freshly made part, throwing localized errors; the
        /// missing-folder message gives the count found and the one-based folder number, so index 3
        /// with 3 folders reports folder 4 of 3.
        /// </summary>
        private static Body2 GetFirstBodyOfCutListFolder(ModelDoc2 partModel, int cutListFolderIndex)
        {
            List<Feature> cutListFolders = CollectCutListFolders(partModel);
            if (cutListFolders.Count == 0)
            {
                throw new InvalidOperationException(Strings.Get("SaveBodies.NoCutListAfterInsert"));
            }

            if (cutListFolderIndex >= cutListFolders.Count)
            {
                throw new InvalidOperationException(
                    Strings.Format("SaveBodies.MissingFolder", cutListFolders.Count, cutListFolderIndex + 1));
            }

            BodyFolder cutListFolder = cutListFolders[cutListFolderIndex].GetSpecificFeature2() as BodyFolder;
            Body2 body = GetFirstBody(cutListFolder);
            if (body == null)
            {
                throw new InvalidOperationException(
                    Strings.Format("SaveBodies.EmptyFolder", cutListFolders[cutListFolderIndex].Name));
            }

            return body;
        }

        /// <summary>
        /// Null for a missing folder, a throwing call or an empty body list; otherwise the first
        /// element, or null if that isn't a Body2.
        /// </summary>
        private static Body2 GetFirstBody(BodyFolder cutListFolder)
        {
            if (cutListFolder == null)
            {
                return null;
            }

            object bodies;
            try
            {
                bodies = cutListFolder.GetBodies();
            }
            catch (Exception)
            {
                return null;
            }

            if (bodies == null)
            {
                return null;
            }

            object[] bodyObjects = (object[])bodies;
            if (bodyObjects.Length == 0)
            {
                return null;
            }

            return bodyObjects[0] as Body2;
        }

        /// <summary>
        /// Turns on the automatic cut list and updates it on the first solid-body or cut-list
        /// folder found, then stops; a failure there is swallowed, and the folder lookup afterwards
        /// then reports what it finds.
        /// </summary>
        private static void UpdateCutList(ModelDoc2 partModel)
        {
            Feature feature = partModel.FirstFeature() as Feature;
            while (feature != null)
            {
                string typeName = feature.GetTypeName2();
                if (string.Equals(typeName, "SolidBodyFolder", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(typeName, "CutListFolder", StringComparison.OrdinalIgnoreCase))
                {
                    BodyFolder bodyFolder = feature.GetSpecificFeature2() as BodyFolder;
                    if (bodyFolder != null)
                    {
                        try
                        {
                            bodyFolder.SetAutomaticCutList(true);
                            bodyFolder.UpdateCutList();
                        }
                        catch (Exception)
                        {
                            // Some part configurations do not expose updatable cut-list folders.
                        }

                        return;
                    }
                }

                feature = feature.GetNextFeature() as Feature;
            }
        }

        /// <summary>
        /// Throws a localized error when no document is active or the active one isn't an assembly.
        /// </summary>
        private ModelDoc2 GetActiveAssembly()
        {
            ModelDoc2 assemblyModel = _solidWorks.ActiveDoc as ModelDoc2;
            if (assemblyModel == null)
            {
                throw new InvalidOperationException(Strings.Get("Common.NoOpenDocument"));
            }

            if (assemblyModel.GetType() != (int)swDocumentTypes_e.swDocASSEMBLY)
            {
                throw new InvalidOperationException(Strings.Get("Common.MustBeAssembly"));
            }

            return assemblyModel;
        }

        /// <summary>
        /// Requires exactly one distinct component; none or several throw SelectExactlyOne.
        /// </summary>
        private static Component2 GetSingleSelectedComponent(ModelDoc2 assemblyModel)
        {
            IReadOnlyList<Component2> selected = GetSelectedComponents(assemblyModel.ISelectionManager);
            if (selected.Count != 1)
            {
                throw new InvalidOperationException(Strings.Get("SaveBodies.SelectExactlyOne"));
            }

            return selected[0];
        }

        private static IReadOnlyList<Component2> GetSelectedComponents(SelectionMgr selectionManager)
        {
            List<Component2> components = new List<Component2>();
            if (selectionManager == null)
            {
                return components;
            }

            HashSet<string> seenNames = new HashSet<string>();
            // Selection indexes run from 1 to the count and -1 as mark means any mark; components,
            // faces, edges and vertices all count as picking their owning component, other types
            // are skipped.
            int selectCount = selectionManager.GetSelectedObjectCount2(-1);
            for (int i = 1; i <= selectCount; i++)
            {
                int objectType = selectionManager.GetSelectedObjectType3(i, -1);
                bool selectsComponent = objectType == (int)swSelectType_e.swSelCOMPONENTS ||
                    objectType == (int)swSelectType_e.swSelFACES ||
                    objectType == (int)swSelectType_e.swSelEDGES ||
                    objectType == (int)swSelectType_e.swSelVERTICES;

                if (!selectsComponent)
                {
                    continue;
                }

                Component2 component = selectionManager.GetSelectedObjectsComponent4(i, -1) as Component2;
                // Duplicates are dropped by Name2: two faces of Frame-1 plus the component Bolt-1
                // give two entries, in first-seen order.
                if (component != null && seenNames.Add(component.Name2))
                {
                    components.Add(component);
                }
            }

            return components;
        }

        /// <summary>
        /// Both lightweight states count; any other suppression state does not.
        /// </summary>
        private static bool IsLightweight(Component2 component)
        {
            int suppressionState = component.GetSuppression2();
            return suppressionState == (int)swComponentSuppressionState_e.swComponentLightweight ||
                suppressionState == (int)swComponentSuppressionState_e.swComponentFullyLightweight;
        }

        /// <summary>
        /// A null result from GetBodies2 is treated as no solid bodies.
        /// </summary>
        private static int CountSolidBodies(PartDoc partDoc)
        {
            object bodies = partDoc.GetBodies2((int)swBodyType_e.swSolidBody, false);
            if (bodies == null)
            {
                return 0;
            }

            return ((object[])bodies).Length;
        }

        /// <summary>
        /// Saves silently in the current file format and throws SaveFailed with the file name and
        /// the SolidWorks error code when SaveAs reports failure.
        /// </summary>
        private static void SaveModelAs(ModelDoc2 model, string targetPath)
        {
            int errors = 0;
            int warnings = 0;
            bool saved = model.Extension.SaveAs(
                targetPath,
                (int)swSaveAsVersion_e.swSaveAsCurrentVersion,
                (int)swSaveAsOptions_e.swSaveAsOptions_Silent,
                null,
                ref errors,
                ref warnings);

            if (!saved)
            {
                throw new InvalidOperationException(
                    Strings.Format("SaveBodies.SaveFailed", System.IO.Path.GetFileName(targetPath), errors));
            }
        }

        /// <summary>
        /// Closes by the model's title; any error while reading the title or closing is ignored.
        /// </summary>
        private void CloseDocumentQuietly(ModelDoc2 model)
        {
            try
            {
                CloseDocumentQuietly(model.GetTitle());
            }
            catch (Exception)
            {
                // Best effort.
            }
        }

        /// <summary>
        /// A blank title is skipped, so CloseDoc is only called with a name.
        /// </summary>
        private void CloseDocumentQuietly(string documentTitle)
        {
            if (string.IsNullOrWhiteSpace(documentTitle))
            {
                return;
            }

            try
            {
                _solidWorks.CloseDoc(documentTitle);
            }
            catch (Exception)
            {
                // Best effort.
            }
        }
    }
}
