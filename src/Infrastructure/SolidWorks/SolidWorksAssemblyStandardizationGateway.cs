/*
 * Standardizes the parts, and optionally the sub-assemblies, of the open SolidWorks assembly, then
 * reports how many parts have a matching drawing. StandardizeParts checks that the active document
 * is a saved assembly and walks its component tree into a de-duplicated, name-filtered path list
 * with parts first. It refuses to start if any file carries the read-only attribute, then opens
 * each file silently and activates it. Each one gets the selected view, bounding-box and unit
 * settings, a rebuild and a silent save, and is closed again. Per-file errors become failure
 * entries instead of stopping the run, and the UI is unlocked both before and after. Two further
 * public methods count and resolve lightweight sub-assemblies of the active assembly.
 */
using LORLETIA.ProjectAssistant.Domain.Enums;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Domain.Ports;
using LORLETIA.ProjectAssistant.Localization;
using SldWorks;
using SwConst;
using System;
using System.Collections.Generic;
using System.IO;

namespace LORLETIA.ProjectAssistant.Infrastructure.SolidWorks
{
    public sealed class SolidWorksAssemblyStandardizationGateway : IAssemblyStandardizationGateway
    {
        /// <summary>
        /// Running SolidWorks session; every document lookup, open, activation and close in this
        /// class goes through it.
        /// </summary>
        private readonly ISldWorks _solidWorks;

        public SolidWorksAssemblyStandardizationGateway(ISldWorks solidWorks)
        {
            _solidWorks = solidWorks;
        }

        public PartStandardizationResult StandardizeParts(PartStandardizationOptions options)
        {
            // Clears any leftover busy or locked state before the run, so documents can be opened
            // and activated.
            EnsureUiUnlocked();

            try
            {
                var assemblyModel = _solidWorks.ActiveDoc as ModelDoc2;

                if (assemblyModel == null)
                {
                    throw new InvalidOperationException(Strings.Get("Common.NoActiveDocument"));
                }

                // Three checks run in order: a missing document, the wrong document type, then an
                // unsaved file. The unsaved case is refused because the output folder and the
                // drawing lookup both come from the assembly's path.
                if (assemblyModel.GetType() != (int)swDocumentTypes_e.swDocASSEMBLY)
                {
                    throw new InvalidOperationException(Strings.Get("Common.MustBeAssembly"));
                }

                string assemblyPath = assemblyModel.GetPathName();

                if (string.IsNullOrEmpty(assemblyPath))
                {
                    throw new InvalidOperationException(Strings.Get("Standardize.SaveAssemblyFirst"));
                }

                string assemblyFolder = Path.GetDirectoryName(assemblyPath);
                string assemblyFileName = Path.GetFileNameWithoutExtension(assemblyPath);

                // Discovery order is kept inside each group, with every .sldprt ahead of every
                // .sldasm. Each part is therefore saved before any sub-assembly in the list that
                // uses it.
                var partPaths = OrderPartsBeforeAssemblies(CollectPartsFromAssemblyTree(assemblyModel, options));

                // The top assembly is never collected by the tree walk, because the root is
                // skipped. It is appended here, after the ordering, so it is always processed
                // last.
                if (options.IncludeAssemblies && NameMatchesFilter(assemblyPath, options))
                {
                    partPaths.Add(assemblyPath);
                }

                // The read-only check covers the whole list before any file is touched. One
                // read-only file aborts the run with nothing saved.
                EnsureNoReadOnlyFiles(partPaths);

                int processed = 0;
                var failures = new List<PartStandardizationFailure>();

                foreach (string partPath in partPaths)
                {
                    try
                    {
                        // The top assembly is already open and is the caller's document. It is
                        // processed in place and is not reopened or closed.
                        if (string.Equals(partPath, assemblyPath, StringComparison.OrdinalIgnoreCase))
                        {
                            PrepareProcessAndSavePart(assemblyModel, options, isAssembly: true);
                            processed++;
                            continue;
                        }

                        int errors;
                        ModelDoc2 partModel = OpenPartSilent(partPath, out errors);

                        if (partModel == null)
                        {
                            // Open errors are bit flags. They are turned into readable reasons,
                            // and the loop moves on to the next path.
                            failures.Add(new PartStandardizationFailure(partPath, DescribeOpenError(errors)));
                            continue;
                        }

                        // A document can still open read-only even though its file attribute
                        // passed the earlier check. It is closed unsaved and recorded as a
                        // failure.
                        if (partModel.IsOpenedReadOnly())
                        {
                            _solidWorks.CloseDoc(partModel.GetTitle());
                            failures.Add(new PartStandardizationFailure(partPath, Strings.Get("Standardize.ReadOnlyPdm")));
                            continue;
                        }

                        // The title is taken before processing so that the finally block can close
                        // the document even when processing or saving throws.
                        string partTitle = partModel.GetTitle();

                        try
                        {
                            PrepareProcessAndSavePart(partModel, options, isAssembly: IsAssemblyFile(partPath));
                            processed++;
                        }
                        finally
                        {
                            _solidWorks.CloseDoc(partTitle);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception for one path, including a failed save from
                        // PrepareProcessAndSavePart, becomes a failure entry. The remaining paths
                        // are still processed.
                        failures.Add(new PartStandardizationFailure(partPath, ex.Message));
                    }
                }

                // Runs whatever the options say, returning the top assembly to an isometric,
                // zoomed-to-fit view after the per-file activations.
                ApplyIsometricViewToAssembly(assemblyModel);

                int withDrawing;
                int withoutDrawing;
                // Only .sldprt paths are counted. Parts that failed processing are still counted,
                // because the list is the collected one and not the successfully processed one.
                CountPartsByDrawingPresence(
                    partPaths.FindAll(path => !IsAssemblyFile(path)),
                    assemblyFolder,
                    out withDrawing,
                    out withoutDrawing);

                return new PartStandardizationResult(
                    assemblyFolder,
                    assemblyFileName,
                    options.IncludeSubAssemblies,
                    processed,
                    withDrawing,
                    withoutDrawing,
                    failures);
            }
            finally
            {
                // Runs on success and on exceptions alike, so a failed run does not leave
                // SolidWorks with its trees or graphics disabled.
                EnsureUiUnlocked();
            }
        }

        /// <summary>
        /// Any exception is swallowed, so a view failure cannot fail a run that has already saved
        /// its files.
        /// </summary>
        private static void ApplyIsometricViewToAssembly(ModelDoc2 assemblyModel)
        {
            try
            {
                assemblyModel.ShowNamedView2("*Isometric", (int)swStandardViews_e.swIsometricView);
                assemblyModel.ViewZoomtofit2();
                assemblyModel.GraphicsRedraw2();
            }
            catch
            {
                // Non-critical; proceed without iso view.
            }
        }

        /// <summary>
        /// Puts SolidWorks and the active document back into an interactive state. It marks no
        /// command in progress and hands control to the user. It re-enables the feature tree,
        /// configuration tree and graphics updates, and stops features from being added directly to
        /// the database. Every step sits in one try, so the first failure silently skips the rest.
        /// </summary>
        private void EnsureUiUnlocked()
        {
            try
            {
                _solidWorks.CommandInProgress = false;
                _solidWorks.UserControl = true;

                var activeModel = _solidWorks.ActiveDoc as ModelDoc2;

                if (activeModel != null)
                {
                    var featureManager = activeModel.FeatureManager;

                    if (featureManager != null)
                    {
                        featureManager.EnableFeatureTree = true;
                    }

                    var configurationManager = activeModel.ConfigurationManager;

                    if (configurationManager != null)
                    {
                        configurationManager.EnableConfigurationTree = true;
                    }

                    ModelView modelView = activeModel.ActiveView as ModelView;

                    if (modelView != null)
                    {
                        modelView.EnableGraphicsUpdate = true;
                    }

                    activeModel.SetAddToDB(false);
                    activeModel.SetDisplayWhenAdded(true);
                    activeModel.GraphicsRedraw2();
                    featureManager?.UpdateFeatureTree();
                }
            }
            catch
            {
                // Proceed even if explicit UI unlock is not fully supported by current context.
            }
        }

        /// <summary>
        /// Returns an empty list when there is no active configuration or root component. The run
        /// then handles at most the top assembly itself.
        /// </summary>
        private static List<string> CollectPartsFromAssemblyTree(ModelDoc2 assemblyModel, PartStandardizationOptions options)
        {
            var partPaths = new List<string>();
            // Case-insensitive set, so a part used several times or under differently cased paths
            // is listed once, at its first occurrence.
            var registeredPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            var configuration = assemblyModel.GetActiveConfiguration() as Configuration;

            if (configuration == null)
            {
                return partPaths;
            }

            var rootComponent = configuration.GetRootComponent3(true);

            if (rootComponent == null)
            {
                return partPaths;
            }

            RecurseComponents(rootComponent, partPaths, registeredPaths, options, true);

            return partPaths;
        }

        /// <summary>
        /// Depth-first walk. A suppressed or hidden component is skipped together with its whole
        /// subtree.
        /// </summary>
        private static void RecurseComponents(
            Component2 component,
            List<string> partPaths,
            HashSet<string> registeredPaths,
            PartStandardizationOptions options,
            bool isRoot)
        {
            // The root stands for the top assembly itself. Its own path is skipped and only its
            // children are examined.
            if (!isRoot)
            {
                if (component.GetSuppression() == (int)swComponentSuppressionState_e.swComponentSuppressed)
                {
                    return;
                }

                // Checks hidden state both ways the API offers, with the argument true and with
                // false. A component hidden in either sense is left out.
                if (component.IsHidden(true) || component.IsHidden(false))
                {
                    return;
                }

                string componentPath = component.GetPathName();

                // A component without a path is not listed, but its children are still walked.
                if (!string.IsNullOrEmpty(componentPath))
                {
                    string extension = Path.GetExtension(componentPath).TrimStart('.').ToLowerInvariant();

                    if (extension == "sldprt")
                    {
                        if (NameMatchesFilter(componentPath, options) && registeredPaths.Add(componentPath))
                        {
                            partPaths.Add(componentPath);
                        }
                    }
                    else if (extension == "sldasm")
                    {
                        // A sub-assembly is listed only when assemblies are included and its name
                        // passes the filter. Its children are walked independently of that test.
                        if (options.IncludeAssemblies && NameMatchesFilter(componentPath, options) &&
                            registeredPaths.Add(componentPath))
                        {
                            partPaths.Add(componentPath);
                        }

                        // Without sub-assembly inclusion, the walk stops at the first sub-assembly
                        // level. Only parts placed directly in the top assembly are collected.
                        if (!options.IncludeSubAssemblies)
                        {
                            return;
                        }
                    }
                }
            }

            var children = component.GetChildren() as object[];

            if (children == null)
            {
                return;
            }

            foreach (object childObject in children)
            {
                if (childObject is Component2 child)
                {
                    RecurseComponents(child, partPaths, registeredPaths, options, false);
                }
            }
        }

        /// <summary>
        /// Matches on the file name without folder or extension, ignoring case. For example, mode
        /// StartsWith with filter "br" accepts "Bracket-01.sldprt", and mode DoesNotContain with
        /// "01" rejects it. A blank or whitespace-only filter accepts everything.
        /// </summary>
        private static bool NameMatchesFilter(string partPath, PartStandardizationOptions options)
        {
            string filterText = options.NameFilterText.Trim();

            if (options.NameFilterMode == NameFilterMode.None || filterText.Length == 0)
            {
                return true;
            }

            string fileName = Path.GetFileNameWithoutExtension(partPath);

            switch (options.NameFilterMode)
            {
                case NameFilterMode.StartsWith:
                    return fileName.StartsWith(filterText, StringComparison.OrdinalIgnoreCase);

                case NameFilterMode.Contains:
                    return fileName.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) >= 0;

                case NameFilterMode.DoesNotContain:
                    return fileName.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) < 0;

                default:
                    return true;
            }
        }

        /// <summary>
        /// Returns 0, rather than throwing, when the active document is missing or is not an
        /// assembly, or when it has no configuration or root component.
        /// </summary>
        public int CountLightweightSubAssemblies()
        {
            ModelDoc2 model = _solidWorks.ActiveDoc as ModelDoc2;

            if (model == null || model.GetType() != (int)swDocumentTypes_e.swDocASSEMBLY)
            {
                return 0;
            }

            Configuration cfg = model.GetActiveConfiguration() as Configuration;

            if (cfg == null)
            {
                return 0;
            }

            Component2 root = cfg.GetRootComponent3(true);

            if (root == null)
            {
                return 0;
            }

            return CountLightweightSubAssembliesRecursive(root, true);
        }

        /// <summary>
        /// Sums lightweight .sldasm components at every depth except the root. Unlike the
        /// collection walk, hidden components are counted and traversed. Only suppressed ones, with
        /// their subtrees, are skipped.
        /// </summary>
        private static int CountLightweightSubAssembliesRecursive(Component2 component, bool isRoot)
        {
            int count = 0;

            if (!isRoot)
            {
                int suppression = component.GetSuppression();

                if (suppression == (int)swComponentSuppressionState_e.swComponentSuppressed)
                    return 0;

                string componentPath = component.GetPathName();

                if (!string.IsNullOrEmpty(componentPath))
                {
                    string extension = Path.GetExtension(componentPath)
                                           .TrimStart('.')
                                           .ToLowerInvariant();

                    if (extension == "sldasm")
                    {
                        if (IsLightweight(suppression))
                        {
                            count++;
                        }
                    }
                }
            }

            var children = component.GetChildren() as object[];

            if (children != null)
            {
                foreach (object childObject in children)
                {
                    if (childObject is Component2 child)
                    {
                        count += CountLightweightSubAssembliesRecursive(child, false);
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Both the lightweight and the fully lightweight suppression states count as lightweight.
        /// </summary>
        private static bool IsLightweight(int suppressionState)
        {
            return suppressionState == (int)swComponentSuppressionState_e.swComponentLightweight ||
                   suppressionState == (int)swComponentSuppressionState_e.swComponentFullyLightweight;
        }

        /// <summary>
        /// Throws when the active document is not an assembly. Resolving is checked by recounting
        /// afterwards, and any sub-assembly still lightweight makes the call throw with that count.
        /// </summary>
        public void ResolveLightweightComponents()
        {
            ModelDoc2 model = _solidWorks.ActiveDoc as ModelDoc2;

            if (model == null || model.GetType() != (int)swDocumentTypes_e.swDocASSEMBLY)
            {
                throw new InvalidOperationException(Strings.Get("Common.MustBeAssembly"));
            }

            AssemblyDoc assemblyDoc = model as AssemblyDoc;

            if (assemblyDoc == null)
            {
                throw new InvalidOperationException(Strings.Get("Standardize.NoAssemblyAccess"));
            }

            assemblyDoc.ResolveAllLightWeightComponents(false);

            int remaining = CountLightweightSubAssemblies();

            if (remaining > 0)
            {
                throw new InvalidOperationException(
                    Strings.Format("Standardize.CannotResolveLightweight", remaining));
            }
        }

        /// <summary>
        /// Looks only at the file-system read-only attribute. Paths that do not exist on disk pass,
        /// and any problem with them surfaces later when the file is opened. The error message
        /// lists every offending path, one per line.
        /// </summary>
        private static void EnsureNoReadOnlyFiles(IEnumerable<string> partPaths)
        {
            var readOnlyPaths = new List<string>();

            foreach (string partPath in partPaths)
            {
                var fileInfo = new FileInfo(partPath);

                if (fileInfo.Exists && (fileInfo.Attributes & FileAttributes.ReadOnly) != 0)
                {
                    readOnlyPaths.Add(partPath);
                }
            }

            if (readOnlyPaths.Count > 0)
            {
                throw new InvalidOperationException(
                    Strings.Get("Standardize.ReadOnlyFiles") + Environment.NewLine +
                    string.Join(Environment.NewLine, readOnlyPaths));
            }
        }

        /// <summary>
        /// The document type passed to OpenDoc6 is chosen from the extension. The file is opened
        /// silently with an empty configuration name. The caller must check for null and read the
        /// error flags.
        /// </summary>
        private ModelDoc2 OpenPartSilent(string path, out int errors)
        {
            errors = 0;
            int warnings = 0;

            int documentType = IsAssemblyFile(path)
                ? (int)swDocumentTypes_e.swDocASSEMBLY
                : (int)swDocumentTypes_e.swDocPART;

            ModelDoc2 model = _solidWorks.OpenDoc6(
                path,
                documentType,
                (int)swOpenDocOptions_e.swOpenDocOptions_Silent,
                "",
                ref errors,
                ref warnings);

            return model;
        }

        private static bool IsAssemblyFile(string path)
        {
            return string.Equals(Path.GetExtension(path), ".sldasm", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Stable two-pass partition that does not modify the input. For example, [A.sldasm,
        /// p1.sldprt, B.sldasm, p2.sldprt] becomes [p1, p2, A, B].
        /// </summary>
        private static List<string> OrderPartsBeforeAssemblies(List<string> paths)
        {
            var ordered = new List<string>();

            foreach (string path in paths)
            {
                if (!IsAssemblyFile(path))
                {
                    ordered.Add(path);
                }
            }

            foreach (string path in paths)
            {
                if (IsAssemblyFile(path))
                {
                    ordered.Add(path);
                }
            }

            return ordered;
        }

        /// <summary>
        /// Several flags can be set at once. For example, not-found plus busy produces both reasons
        /// joined by ", ". A code with none of the listed flags is reported by its number instead.
        /// </summary>
        private static string DescribeOpenError(int errorCode)
        {
            var reasons = new List<string>();

            if ((errorCode & (int)swFileLoadError_e.swFileNotFoundError) != 0)
            {
                reasons.Add(Strings.Get("Standardize.OpenError.NotFound"));
            }

            if ((errorCode & (int)swFileLoadError_e.swInvalidFileTypeError) != 0)
            {
                reasons.Add(Strings.Get("Standardize.OpenError.InvalidType"));
            }

            if ((errorCode & (int)swFileLoadError_e.swFutureVersion) != 0)
            {
                reasons.Add(Strings.Get("Standardize.OpenError.FutureVersion"));
            }

            if ((errorCode & (int)swFileLoadError_e.swFileRequiresRepairError) != 0 ||
                (errorCode & (int)swFileLoadError_e.swFileCriticalDataRepairError) != 0)
            {
                reasons.Add(Strings.Get("Standardize.OpenError.NeedsRepair"));
            }

            if ((errorCode & (int)swFileLoadError_e.swLowResourcesError) != 0)
            {
                reasons.Add(Strings.Get("Standardize.OpenError.LowResources"));
            }

            if ((errorCode & (int)swFileLoadError_e.swApplicationBusy) != 0)
            {
                reasons.Add(Strings.Get("Standardize.OpenError.Busy"));
            }

            if (reasons.Count == 0)
            {
                return Strings.Format("Standardize.OpenError.WithCode", errorCode);
            }

            return Strings.Format("Standardize.OpenError.WithReasons", string.Join(", ", reasons));
        }

        /// <summary>
        /// Falls back to the document it was given when activation returns null. Later steps always
        /// have a model to work on, though it may not be the active one.
        /// </summary>
        private ModelDoc2 ActivateDocSafe(ModelDoc2 model)
        {
            int activateError = 0;
            var activated = _solidWorks.ActivateDoc3(
                model.GetTitle(),
                true,
                (int)swRebuildOnActivation_e.swUserDecision,
                ref activateError) as ModelDoc2;

            return activated ?? model;
        }

        /// <summary>
        /// Deletes one BoundingBox feature per pass, with its children, and then restarts from the
        /// first feature. The walk never continues from a feature that has just been deleted.
        /// Deletion stops after five passes, so at most five are removed.
        /// </summary>
        private static void DeleteExistingBoundingBoxes(ModelDoc2 model)
        {
            for (int attempt = 0; attempt < 5; attempt++)
            {
                bool foundBoundingBox = false;
                var feature = model.FirstFeature() as Feature;

                while (feature != null)
                {
                    if (string.Equals(feature.GetTypeName2(), "BoundingBox", StringComparison.OrdinalIgnoreCase))
                    {
                        feature.Select2(false, 0);
                        model.Extension.DeleteSelection2((int)swDeleteSelectionOptions_e.swDelete_Children);
                        foundBoundingBox = true;
                        break;
                    }

                    feature = feature.GetNextFeature() as Feature;
                }

                if (!foundBoundingBox)
                {
                    break;
                }
            }

            model.ClearSelection2(true);
        }

        /// <summary>
        /// Switches on direct database adding for the feature creation and restores the caller's
        /// setting in finally. Returns false when the definition cannot be obtained, creation
        /// returns null, or anything throws.
        /// </summary>
        private static bool CreateBoundingBoxBestFit(ModelDoc2 model)
        {
            bool originalAddToDb = model.GetAddToDB();
            model.SetAddToDB(true);

            try
            {
                var featureMgr = model.FeatureManager;
                var bbData = featureMgr.CreateDefinition((int)swFeatureNameID_e.swFmBoundingBox) as BoundingBoxFeatureData;

                if (bbData == null)
                {
                    return false;
                }

                // Best-fit sizing, with surfaces and hidden bodies included in what the box
                // encloses.
                bbData.ReferenceFaceOrPlane = (int)swGlobalBoundingBoxFitOptions_e.swBoundingBoxType_BestFitSize;
                bbData.IncludeSurfaces = true;
                bbData.IncludeHiddenBodies = true;
                return featureMgr.CreateFeature(bbData) != null;
            }
            catch
            {
                return false;
            }
            finally
            {
                model.SetAddToDB(originalAddToDb);
                model.ClearSelection2(true);
            }
        }

        /// <summary>
        /// Turns off only the display toggle for the global bounding box. The feature itself stays
        /// in the model.
        /// </summary>
        private static void HideBoundingBoxGraphicsOnly(ModelDoc2 model)
        {
            model.Extension.SetUserPreferenceToggle(
                (int)swUserPreferenceToggle_e.swViewDispGlobalBBox,
                (int)swUserPreferenceOption_e.swDetailingNoOptionSpecified,
                false);
        }

        /// <summary>
        /// Applied before any single unit, so that the individual linear, dual, mass and volume
        /// units set next belong to a custom unit system.
        /// </summary>
        private static void EnsureCustomUnitSystem(ModelDoc2 model)
        {
            model.Extension.SetUserPreferenceInteger(
                (int)swUserPreferenceIntegerValue_e.swUnitSystem,
                (int)swUserPreferenceOption_e.swDetailingNoOptionSpecified,
                (int)swUnitSystem_e.swUnitSystem_Custom);
        }

        private static void ApplyUnitsLinear(ModelDoc2 model, LinearUnit unit)
        {
            model.Extension.SetUserPreferenceInteger(
                (int)swUserPreferenceIntegerValue_e.swUnitsLinear,
                (int)swUserPreferenceOption_e.swDetailingNoOptionSpecified,
                (int)MapLinearUnit(unit));
        }

        private static void ApplyUnitsDualLinear(ModelDoc2 model, LinearUnit unit)
        {
            model.Extension.SetUserPreferenceInteger(
                (int)swUserPreferenceIntegerValue_e.swUnitsDualLinear,
                (int)swUserPreferenceOption_e.swDetailingNoOptionSpecified,
                (int)MapLinearUnit(unit));
        }

        private static void ApplyUnitsMass(ModelDoc2 model, MassUnit unit)
        {
            model.Extension.SetUserPreferenceInteger(
                (int)swUserPreferenceIntegerValue_e.swUnitsMassPropMass,
                (int)swUserPreferenceOption_e.swDetailingNoOptionSpecified,
                (int)MapMassUnit(unit));
        }

        private static void ApplyUnitsVolume(ModelDoc2 model, VolumeUnit unit)
        {
            model.Extension.SetUserPreferenceInteger(
                (int)swUserPreferenceIntegerValue_e.swUnitsMassPropVolume,
                (int)swUserPreferenceOption_e.swDetailingNoOptionSpecified,
                (int)MapVolumeUnit(unit));
        }

        /// <summary>
        /// Anything other than meters or inches maps to millimeters.
        /// </summary>
        private static swLengthUnit_e MapLinearUnit(LinearUnit unit)
        {
            switch (unit)
            {
                case LinearUnit.Meters:
                    return swLengthUnit_e.swMETER;

                case LinearUnit.Inches:
                    return swLengthUnit_e.swINCHES;

                default:
                    return swLengthUnit_e.swMM;
            }
        }

        /// <summary>
        /// Anything other than grams or pounds maps to kilograms.
        /// </summary>
        private static swUnitsMassPropMass_e MapMassUnit(MassUnit unit)
        {
            switch (unit)
            {
                case MassUnit.Grams:
                    return swUnitsMassPropMass_e.swUnitsMassPropMass_Grams;

                case MassUnit.Pounds:
                    return swUnitsMassPropMass_e.swUnitsMassPropMass_Pounds;

                default:
                    return swUnitsMassPropMass_e.swUnitsMassPropMass_Kilograms;
            }
        }

        /// <summary>
        /// Any value without a case here maps to cubic centimeters.
        /// </summary>
        private static swUnitsMassPropVolume_e MapVolumeUnit(VolumeUnit unit)
        {
            switch (unit)
            {
                case VolumeUnit.MetersCubed:
                    return swUnitsMassPropVolume_e.swUnitsMassPropVolume_Meters3;

                case VolumeUnit.InchesCubed:
                    return swUnitsMassPropVolume_e.swUnitsMassPropVolume_Inches3;

                case VolumeUnit.Liters:
                    return swUnitsMassPropVolume_e.swUnitsMassPropVolume_Liters;

                default:
                    return swUnitsMassPropVolume_e.swUnitsMassPropVolume_Centimeters3;
            }
        }

        /// <summary>
        /// Works on the activated document, so view and selection calls act on the visible model.
        /// Any failure throws to the caller's per-file handler, and the document is left unsaved.
        /// </summary>
        private void PrepareProcessAndSavePart(ModelDoc2 partDoc, PartStandardizationOptions options, bool isAssembly)
        {
            ModelDoc2 activeModel = ActivateDocSafe(partDoc);

            ModelView modelView = activeModel.ActiveView as ModelView;

            if (options.StandardizeIsometricView)
            {
                activeModel.ShowNamedView2("*Isometric", (int)swStandardViews_e.swIsometricView);
                activeModel.ViewZoomtofit2();
                // A factor of 1.0 leaves the zoom unchanged. The null check covers a document with
                // no active view.
                modelView?.ZoomByFactor(1.0);
            }

            // Bounding boxes are handled only for parts. The graphics are hidden only when a new
            // box was actually created.
            if (options.StandardizeBoundingBox && !isAssembly)
            {
                DeleteExistingBoundingBoxes(activeModel);

                if (CreateBoundingBoxBestFit(activeModel))
                {
                    HideBoundingBoxGraphicsOnly(activeModel);
                }
            }

            // The custom unit system is set only when at least one unit option is on. Otherwise
            // the document's unit settings are left alone.
            bool needsUnits = options.StandardizeUnitsLinear ||
                              options.StandardizeUnitsDualLinear ||
                              options.StandardizeUnitsMass ||
                              options.StandardizeUnitsVolume;

            if (needsUnits)
            {
                EnsureCustomUnitSystem(activeModel);

                if (options.StandardizeUnitsLinear)
                {
                    ApplyUnitsLinear(activeModel, options.LinearUnit);
                }

                if (options.StandardizeUnitsDualLinear)
                {
                    ApplyUnitsDualLinear(activeModel, options.DualLinearUnit);
                }

                if (options.StandardizeUnitsMass)
                {
                    ApplyUnitsMass(activeModel, options.MassUnit);
                }

                if (options.StandardizeUnitsVolume)
                {
                    ApplyUnitsVolume(activeModel, options.VolumeUnit);
                }
            }

            // The isometric view is applied again after the bounding-box and unit edits, so the
            // saved document ends in that view.
            if (options.StandardizeIsometricView)
            {
                activeModel.ShowNamedView2("*Isometric", (int)swStandardViews_e.swIsometricView);
                activeModel.ViewZoomtofit2();
                modelView?.ZoomByFactor(1.0);
            }

            // Rebuilds so the new bounding box and unit settings take effect before saving.
            activeModel.EditRebuild3();
            activeModel.GraphicsRedraw2();

            // Works on the document-level custom properties. The temporary property is added only
            // if new, then set to the current time, then deleted. The document has been edited
            // before Save3 and ends with no such property. A property already carrying that name
            // is removed.
            CustomPropertyManager customProperties = activeModel.Extension.CustomPropertyManager[""];
            string dirtyValue = DateTime.Now.ToString();
            customProperties.Add3("__DIRTY__", (int)swCustomInfoType_e.swCustomInfoText, dirtyValue, (int)swCustomPropertyAddOption_e.swCustomPropertyOnlyIfNew);
            customProperties.Set2("__DIRTY__", dirtyValue);
            customProperties.Delete2("__DIRTY__");

            int saveError = 0;
            int saveWarnings = 0;
            bool saved = activeModel.Save3(
                (int)swSaveAsOptions_e.swSaveAsOptions_Silent,
                ref saveError,
                ref saveWarnings);

            // A false return or a non-zero error code both count as failure. The thrown message
            // carries the error code.
            if (!saved || saveError != 0)
            {
                throw new InvalidOperationException(Strings.Format("Standardize.SaveFailed", saveError));
            }
        }

        /// <summary>
        /// Drawings are looked up only in the assembly's own folder, without subfolders, and
        /// matched by base name ignoring case. For example, "Bracket.slddrw" there marks
        /// "Bracket.sldprt" as having a drawing even if the part is stored elsewhere. A missing
        /// folder counts every part as without a drawing.
        /// </summary>
        private static void CountPartsByDrawingPresence(
            IEnumerable<string> partPaths,
            string assemblyFolder,
            out int withDrawing,
            out int withoutDrawing)
        {
            var drawingBaseNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            if (Directory.Exists(assemblyFolder))
            {
                string[] drawings = Directory.GetFiles(
                    assemblyFolder,
                    "*.slddrw");

                for (int i = 0; i < drawings.Length; i++)
                {
                    drawingBaseNames.Add(Path.GetFileNameWithoutExtension(drawings[i]));
                }
            }

            withDrawing = 0;
            withoutDrawing = 0;

            foreach (string path in partPaths)
            {
                if (drawingBaseNames.Contains(Path.GetFileNameWithoutExtension(path)))
                {
                    withDrawing++;
                }
                else
                {
                    withoutDrawing++;
                }
            }
        }
    }
}
