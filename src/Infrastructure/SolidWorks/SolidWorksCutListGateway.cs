/*
 * Lists, reads, writes, renames and exports the cut-list folders of the active SolidWorks part for
 * the domain layer. Every public method reads ActiveDoc again through the shared ISldWorks handle.
 * It then walks the top-level feature tree from FirstFeature and picks CutListFolder features by
 * exact name, so an item id is simply the folder's current feature name. Property reads go through
 * Get6 and return either the raw stored text or the resolved text. Flat-pattern export first
 * rebuilds the cut list and collects the sheet-metal folder names. For each name and format, it
 * looks the folder up again, selects the last feature of its first body and calls ExportToDWG2.
 */
using LORLETIA.ProjectAssistant.Domain.Enums;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Domain.Ports;
using LORLETIA.ProjectAssistant.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SldWorks;
using SwConst;

namespace LORLETIA.ProjectAssistant.Infrastructure.SolidWorks
{
    /// <summary>
    /// SolidWorks adapter for active editable part cut-list items.
    /// </summary>
    public sealed class SolidWorksCutListGateway : ICutListGateway
    {
        /// <summary>
        /// Field type code passed to Add3 for every property written by SetCustomProperties.
        /// </summary>
        private const int CustomPropertyFieldType = 30;
        /// <summary>
        /// GetCutListType must return this value for a folder to be picked up by
        /// CollectSheetCutListItemNames.
        /// </summary>
        private const int SheetMetalCutListType = 2;
        /// <summary>
        /// Action and options arguments passed unchanged to ExportToDWG2 for every flat-pattern
        /// file.
        /// </summary>
        private const int ExportSheetMetalAction = 1;
        private const int FlatPatternSheetMetalOptions = 5;
        /// <summary>
        /// Each dimension has an English and a Portuguese property name; the Portuguese one is read
        /// only when the English read comes back empty.
        /// </summary>
        private const string EnglishThicknessPropertyName = "Sheet Metal Thickness";
        private const string PortugueseThicknessPropertyName = "Espessura da Chapa metálica";
        private const string EnglishWidthPropertyName = "Bounding Box Width";
        private const string PortugueseWidthPropertyName = "Largura da Caixa delimitadora";
        private const string EnglishLengthPropertyName = "Bounding Box Length";
        private const string PortugueseLengthPropertyName = "Comprimento da Caixa delimitadora";
        private const string QuantityPropertyName = "QUANTITY";
        private const string MaterialPropertyName = "Material";
        private const string WeldmentDescriptionPropertyName = "Description";
        private const string GnMaterialPropertyName = "GN-MATERIAL";
        /// <summary>
        /// GetExportName and ExportFlatPatterns read the second name when includeQuantityInFileName
        /// is true and the first otherwise.
        /// </summary>
        private const string ExportNamePropertyName = "CL-EXPORT-NAME";
        private const string ExportNameWithQuantityPropertyName = "CL-EXPORT-NAME-2";
        /// <summary>
        /// Followed by the 1-based position in the rename list, e.g. the third id becomes
        /// temp_name_3 during the first rename pass.
        /// </summary>
        private const string TemporaryNamePrefix = "temp_name_";

        /// <summary>
        /// ActiveDoc is read again on every call instead of being cached, so each call works on
        /// whichever document is active at that moment.
        /// </summary>
        private readonly ISldWorks _solidWorks;

        public SolidWorksCutListGateway(ISldWorks solidWorks)
        {
            _solidWorks = solidWorks;
        }

        /// <summary>
        /// Reads direct child cut-list features from the active editable part.
        /// </summary>
        public IReadOnlyList<CutListItemInfo> GetCutListItems()
        {
            // A missing active document or a non-model document yields an empty list instead of an
            // exception, unlike the other public methods.
            ModelDoc2 model = _solidWorks.ActiveDoc as ModelDoc2;
            if (model == null)
            {
                return new List<CutListItemInfo>();
            }

            // Drawings and assemblies also yield an empty list.
            if (model.GetType() != (int)swDocumentTypes_e.swDocPART)
            {
                return new List<CutListItemInfo>();
            }

            var items = new List<CutListItemInfo>();
            // GetNextFeature visits only sibling features, so folders are taken from the top level
            // of the tree; child features are not descended into.
            Feature feature = model.FirstFeature();

            while (feature != null)
            {
                // Appends an item only for a CutListFolder that still has bodies.
                CollectCutListItemsFromFeature(feature, items);
                feature = feature.GetNextFeature();
            }

            return items;
        }

        /// <summary>
        /// Reads supported custom properties from the selected cut-list item.
        /// </summary>
        public CutListItemProperties GetItemProperties(string itemId)
        {
            if (string.IsNullOrWhiteSpace(itemId))
            {
                throw new ArgumentException("Item id cannot be null or empty.", nameof(itemId));
            }

            ModelDoc2 model = _solidWorks.ActiveDoc as ModelDoc2;
            if (model == null)
            {
                throw new System.InvalidOperationException(Strings.Get("Common.NoActiveDocument"));
            }

            // Matches by exact, case-sensitive name; no document-type check is made here, so a
            // non-part document simply has no matching folder.
            Feature feature = FindCutListFeatureByName(model, itemId);
            if (feature == null)
            {
                // The exception message lists the names of all cut-list folders present, which
                // helps when an id has gone stale after a rename.
                throw CutListItemNotFoundException(model, itemId);
            }

            CustomPropertyManager propertyManager = feature.CustomPropertyManager;
            // Dimensions are read as raw text, not resolved. For example, when Sheet Metal
            // Thickness is empty, the Portuguese thickness property is read instead.
            string thickness = GetPropertyValueWithFallback(
                propertyManager,
                EnglishThicknessPropertyName,
                PortugueseThicknessPropertyName);
            string width = GetPropertyValueWithFallback(
                propertyManager,
                EnglishWidthPropertyName,
                PortugueseWidthPropertyName);
            string length = GetPropertyValueWithFallback(
                propertyManager,
                EnglishLengthPropertyName,
                PortugueseLengthPropertyName);
            string quantity = GetPropertyValue(propertyManager, QuantityPropertyName);
            string material = GetPropertyValue(propertyManager, MaterialPropertyName);
            string weldmentDescription = GetPropertyValue(propertyManager, WeldmentDescriptionPropertyName);
            // Unlike the other fields, this one takes the resolved text, so an expression-based
            // value comes back evaluated.
            string gnMaterial = GetResolvedPropertyValue(propertyManager, GnMaterialPropertyName);

            return new CutListItemProperties(
                thickness,
                width,
                length,
                quantity,
                material,
                weldmentDescription,
                gnMaterial);
        }

        /// <summary>
        /// Sets selected custom properties on the selected cut-list item.
        /// </summary>
        public void SetCustomProperties(string itemId, IReadOnlyList<CutListCustomProperty> properties)
        {
            if (string.IsNullOrWhiteSpace(itemId))
            {
                throw new ArgumentException("Item id cannot be null or empty.", nameof(itemId));
            }

            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            ModelDoc2 model = _solidWorks.ActiveDoc as ModelDoc2;
            if (model == null)
            {
                throw new System.InvalidOperationException(Strings.Get("Common.NoActiveDocument"));
            }

            Feature feature = FindCutListFeatureByName(model, itemId);
            if (feature == null)
            {
                throw CutListItemNotFoundException(model, itemId);
            }

            CustomPropertyManager propertyManager = feature.CustomPropertyManager;

            // Entries are applied in list order; if two entries share a name, the later one that
            // passes the checks replaces the earlier because Add3 deletes and re-adds.
            for (int i = 0; i < properties.Count; i++)
            {
                CutListCustomProperty property = properties[i];

                // With SkipIfCurrentlyLinked set, a property whose Get6 link flag is true is left
                // alone so its link survives.
                if (property.SkipIfCurrentlyLinked && IsPropertyLinked(propertyManager, property.Name))
                {
                    continue;
                }

                // With OverwriteExisting false, a property that already has non-whitespace text is
                // kept, while an empty or whitespace-only one is still written.
                if (!property.OverwriteExisting
                    && !string.IsNullOrWhiteSpace(propertyManager.Get(property.Name)))
                {
                    continue;
                }

                // The delete-and-add option replaces any existing property of the same name,
                // whatever its previous type or value.
                propertyManager.Add3(
                    property.Name,
                    CustomPropertyFieldType,
                    property.Value,
                    (int)swCustomPropertyAddOption_e.swCustomPropertyDeleteAndAdd);
            }
        }

        /// <summary>
        /// Renames cut-list items by id. Each item is first moved to a temporary name
        /// so chained renames in the same model do not collide with existing names.
        /// </summary>
        public void RenameCutListItems(IReadOnlyList<string> itemIds, IReadOnlyList<string> newNames)
        {
            if (itemIds == null)
            {
                throw new ArgumentNullException(nameof(itemIds));
            }

            if (newNames == null)
            {
                throw new ArgumentNullException(nameof(newNames));
            }

            // Mismatched counts are rejected before any feature is touched.
            if (itemIds.Count != newNames.Count)
            {
                throw new ArgumentException(
                    "Each cut list item needs exactly one new name.",
                    nameof(newNames));
            }

            // Names are checked before the first pass, so an empty one leaves no item under a
            // temporary name.
            if (newNames.Any(string.IsNullOrWhiteSpace))
            {
                throw new ArgumentException("New name cannot be null or empty.", nameof(newNames));
            }

            // Two passes let names be swapped or shifted. For example, with ids A and B renamed to
            // B and A, pass one gives temp_name_1 and temp_name_2, and pass two gives B and A, so
            // no step targets a name still in use.
            for (int index = 0; index < itemIds.Count; index++)
            {
                RenameCutListItem(itemIds[index], TemporaryNamePrefix + (index + 1));
            }

            for (int index = 0; index < itemIds.Count; index++)
            {
                // A throw in either pass stops at once, and items already handled keep their
                // temporary or new names.
                RenameCutListItem(TemporaryNamePrefix + (index + 1), newNames[index]);
            }
        }

        /// <summary>
        /// Finds the active document and the folder again on every call, so itemId must be the
        /// folder's name at that moment, including a temporary name from the first pass.
        /// </summary>
        private void RenameCutListItem(string itemId, string newName)
        {
            if (string.IsNullOrWhiteSpace(itemId))
            {
                throw new ArgumentException("Item id cannot be null or empty.", nameof(itemId));
            }

            if (string.IsNullOrWhiteSpace(newName))
            {
                throw new ArgumentException("New name cannot be null or empty.", nameof(newName));
            }

            ModelDoc2 model = _solidWorks.ActiveDoc as ModelDoc2;
            if (model == null)
            {
                throw new System.InvalidOperationException(Strings.Get("Common.NoActiveDocument"));
            }

            Feature feature = FindCutListFeatureByName(model, itemId);
            if (feature == null)
            {
                throw CutListItemNotFoundException(model, itemId);
            }

            try
            {
                // Any exception from the name setter is rewrapped with both names plus the inner
                // exception's type and message, and the original is kept as InnerException.
                feature.Name = newName;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    Strings.Format("CutList.RenameFailed", itemId, newName, ex.GetType().Name + ": " + ex.Message),
                    ex);
            }
        }

        /// <summary>
        /// Returns the configured export file name for a cut-list item, or the item id when unset.
        /// </summary>
        public string GetExportName(string itemId, bool includeQuantityInFileName)
        {
            // A blank id returns an empty string rather than throwing.
            if (string.IsNullOrWhiteSpace(itemId))
            {
                return string.Empty;
            }

            ModelDoc2 model = _solidWorks.ActiveDoc as ModelDoc2;
            if (model == null)
            {
                // When there is no active document or no matching folder, the id itself is used as
                // the export name.
                return itemId;
            }

            Feature feature = FindCutListFeatureByName(model, itemId);
            if (feature == null)
            {
                return itemId;
            }

            string propertyName = includeQuantityInFileName ? ExportNameWithQuantityPropertyName : ExportNamePropertyName;
            // Resolved text is used, so a property built from an expression yields its evaluated
            // value; whitespace-only text falls back to the id.
            string value = GetResolvedPropertyValue(feature.CustomPropertyManager, propertyName);
            if (string.IsNullOrWhiteSpace(value))
            {
                return itemId;
            }

            return value;
        }

        /// <summary>
        /// Exports flat-pattern representations for every sheet-metal cut-list item in the active part.
        /// </summary>
        public FlatPatternExportResult ExportFlatPatterns(
            string exportFolderPath,
            bool includeQuantityInFileName,
            bool exportAsDwg,
            bool exportAsDxf)
        {
            if (string.IsNullOrWhiteSpace(exportFolderPath))
            {
                throw new ArgumentException("Export folder path cannot be null or empty.", nameof(exportFolderPath));
            }

            ModelDoc2 model = _solidWorks.ActiveDoc as ModelDoc2;
            if (model == null)
            {
                throw new InvalidOperationException(Strings.Get("Common.NoActiveDocument"));
            }

            if (!(model is PartDoc))
            {
                throw new InvalidOperationException(Strings.Get("Common.MustBePart"));
            }

            // The part's path is passed as the source argument of every ExportToDWG2 call.
            string sourceFilePath = model.GetPathName();
            string exportNamePropertyName = includeQuantityInFileName
                ? ExportNameWithQuantityPropertyName
                : ExportNamePropertyName;
            // Trailing backslashes are collapsed to exactly one, e.g. both "C:\out" and "C:\out\\"
            // become "C:\out\", because file paths are later built by plain concatenation.
            string normalizedFolderPath = exportFolderPath.TrimEnd('\\') + "\\";

            // The rebuild runs before names are collected so the folder list reflects the part's
            // current bodies.
            RebuildCutList(model);
            // Names are collected once, and each export then looks its folder up again by name.
            List<string> itemNames = CollectSheetCutListItemNames(model);
            int exportedCount = 0;

            for (int index = 0; index < itemNames.Count; index++)
            {
                string itemName = itemNames[index];
                // An item counts once if at least one format succeeds. For example, DWG succeeding
                // and DXF failing still counts it; with both format flags false, no item is
                // counted.
                bool anyExported = false;

                if (exportAsDwg)
                {
                    anyExported |= ExportSheetByName(
                        itemName,
                        exportNamePropertyName,
                        normalizedFolderPath,
                        ".dwg",
                        sourceFilePath);
                }

                if (exportAsDxf)
                {
                    anyExported |= ExportSheetByName(
                        itemName,
                        exportNamePropertyName,
                        normalizedFolderPath,
                        ".dxf",
                        sourceFilePath);
                }

                if (anyExported)
                {
                    exportedCount++;
                }
            }

            // The result pairs the number of sheet-metal items found with how many produced at
            // least one file.
            return new FlatPatternExportResult(itemNames.Count, exportedCount);
        }

        /// <summary>
        /// Every missing precondition returns false instead of throwing, so one bad item lowers the
        /// exported count without stopping the loop.
        /// </summary>
        private bool ExportSheetByName(
            string itemName,
            string exportNamePropertyName,
            string exportFolderPrefix,
            string fileExtension,
            string sourceFilePath)
        {
            ModelDoc2 model = _solidWorks.ActiveDoc as ModelDoc2;
            if (model == null)
            {
                return false;
            }

            PartDoc partDoc = model as PartDoc;
            if (partDoc == null)
            {
                return false;
            }

            Feature feature = FindCutListFeatureByName(model, itemName);
            if (feature == null)
            {
                return false;
            }

            BodyFolder bodyFolder = feature.GetSpecificFeature2() as BodyFolder;
            if (bodyFolder == null)
            {
                return false;
            }

            // Uses the same fallback as GetExportName. For example, an empty property on folder
            // "Plate 1" with ".dxf" gives the prefix followed by "Plate 1.dxf".
            string exportName = GetResolvedPropertyValue(feature.CustomPropertyManager, exportNamePropertyName);
            if (string.IsNullOrWhiteSpace(exportName))
            {
                exportName = itemName;
            }

            string outputFilePath = exportFolderPrefix + exportName + fileExtension;
            return ExportSelectedFlatPattern(partDoc, bodyFolder, outputFilePath, sourceFilePath);
        }

        /// <summary>
        /// Uses the same top-level walk as GetCutListItems, but keeps only sheet-metal folders that
        /// have bodies, returning names in tree order.
        /// </summary>
        private static List<string> CollectSheetCutListItemNames(ModelDoc2 model)
        {
            var result = new List<string>();
            Feature feature = model.FirstFeature();

            while (feature != null)
            {
                if (string.Equals(feature.GetTypeName2(), "CutListFolder", StringComparison.OrdinalIgnoreCase))
                {
                    BodyFolder bodyFolder = feature.GetSpecificFeature2() as BodyFolder;
                    if (bodyFolder != null
                        && bodyFolder.GetCutListType() == SheetMetalCutListType
                        && HasBodies(bodyFolder))
                    {
                        result.Add(feature.Name);
                    }
                }

                feature = feature.GetNextFeature();
            }

            return result;
        }

        /// <summary>
        /// Stops after the first SolidBodyFolder or CutListFolder that RebuildCutListOnce handles;
        /// later body folders are not processed.
        /// </summary>
        private static void RebuildCutList(ModelDoc2 model)
        {
            Feature feature = model.FirstFeature();
            while (feature != null)
            {
                if (RebuildCutListOnce(feature))
                {
                    break;
                }

                feature = feature.GetNextFeature();
            }
        }

        /// <summary>
        /// Only the first body in the folder is used, and the last entry in that body's feature
        /// list is selected just before the export call.
        /// </summary>
        private static bool ExportSelectedFlatPattern(
            PartDoc partDoc,
            BodyFolder cutListFolder,
            string outputFilePath,
            string sourceFilePath)
        {
            object cutListBodies = cutListFolder.GetBodies();
            if (cutListBodies == null)
            {
                return false;
            }

            // Both variants are cast straight to object[]; any other runtime type throws
            // InvalidCastException instead of returning false.
            object[] bodyCollection = (object[])cutListBodies;
            if (bodyCollection.Length == 0)
            {
                return false;
            }

            Body2 cutListBody = bodyCollection[0] as Body2;
            if (cutListBody == null)
            {
                return false;
            }

            object bodyFeatures = cutListBody.GetFeatures();
            if (bodyFeatures == null)
            {
                return false;
            }

            object[] featureCollection = (object[])bodyFeatures;
            if (featureCollection.Length == 0)
            {
                return false;
            }

            Feature lastBodyFeature = featureCollection[featureCollection.Length - 1] as Feature;
            if (lastBodyFeature == null)
            {
                return false;
            }

            // Passing false to Select2 replaces the current selection instead of adding to it.
            lastBodyFeature.Select2(false, 0);
            // An existing output file, even a read-only one, is removed first; if removal fails,
            // the export still runs.
            DeleteExistingFile(outputFilePath);

            bool exported = partDoc.ExportToDWG2(
                outputFilePath,
                sourceFilePath,
                ExportSheetMetalAction,
                true,
                null,
                false,
                false,
                FlatPatternSheetMetalOptions,
                null);

            // Pending Windows messages are pumped after each export, before control returns to the
            // next item or format.
            System.Windows.Forms.Application.DoEvents();
            return exported;
        }

        /// <summary>
        /// Clears the read-only attribute before deleting; any exception from the check, attribute
        /// change or delete is swallowed.
        /// </summary>
        private static void DeleteExistingFile(string filePath)
        {
            try
            {
                if (!System.IO.File.Exists(filePath))
                {
                    return;
                }

                System.IO.FileAttributes attributes = System.IO.File.GetAttributes(filePath);
                if ((attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                {
                    System.IO.File.SetAttributes(filePath, attributes & ~System.IO.FileAttributes.ReadOnly);
                }

                System.IO.File.Delete(filePath);
            }
            catch (Exception)
            {
                // Continue export if delete fails.
            }
        }

        /// <summary>
        /// Returns true once a body folder has been processed, which tells RebuildCutList to stop
        /// walking.
        /// </summary>
        private static bool RebuildCutListOnce(Feature feature)
        {
            string typeName = feature.GetTypeName2();
            bool isBodyFolder =
                string.Equals(typeName, "SolidBodyFolder", StringComparison.OrdinalIgnoreCase)
                || string.Equals(typeName, "CutListFolder", StringComparison.OrdinalIgnoreCase);

            if (!isBodyFolder)
            {
                return false;
            }

            BodyFolder bodyFolder = feature.GetSpecificFeature2() as BodyFolder;
            if (bodyFolder == null)
            {
                return false;
            }

            // The automatic-update flag is captured before the toggle and restored afterwards.
            bool automaticCutList = bodyFolder.GetAutomaticCutList();
            bool automaticUpdate = bodyFolder.GetAutomaticUpdate();

            // When automatic cut list is already on, it is switched off and on again; when it is
            // off, it is only switched on. Either way it stays on afterwards.
            if (automaticCutList)
            {
                bodyFolder.SetAutomaticCutList(false);
            }

            bodyFolder.SetAutomaticCutList(true);
            bodyFolder.UpdateCutList();
            bodyFolder.SetAutomaticUpdate(automaticUpdate);
            return true;
        }

        /// <summary>
        /// The fallback is read only when the primary value is null or empty; whitespace-only
        /// primary text is returned as is.
        /// </summary>
        private static string GetPropertyValueWithFallback(
            CustomPropertyManager propertyManager,
            string primaryName,
            string fallbackName)
        {
            string value = GetPropertyValue(propertyManager, primaryName);
            if (string.IsNullOrEmpty(value))
            {
                value = GetPropertyValue(propertyManager, fallbackName);
            }

            return value;
        }

        /// <summary>
        /// Returns the stored text, possibly an unevaluated expression, with null mapped to an
        /// empty string.
        /// </summary>
        private static string GetPropertyValue(CustomPropertyManager propertyManager, string fieldName)
        {
            string valueOut;
            string resolvedValueOut;
            bool wasResolved;
            bool linkToSheet;
            propertyManager.Get6(fieldName, true, out valueOut, out resolvedValueOut, out wasResolved, out linkToSheet);
            return valueOut ?? string.Empty;
        }

        /// <summary>
        /// Makes the same Get6 call as GetPropertyValue but returns the evaluated text, with null
        /// mapped to empty.
        /// </summary>
        private static string GetResolvedPropertyValue(CustomPropertyManager propertyManager, string fieldName)
        {
            string valueOut;
            string resolvedValueOut;
            bool wasResolved;
            bool linkToSheet;
            propertyManager.Get6(fieldName, true, out valueOut, out resolvedValueOut, out wasResolved, out linkToSheet);
            return resolvedValueOut ?? string.Empty;
        }

        /// <summary>
        /// Returns Get6's linkToSheet output for the named property.
        /// </summary>
        private static bool IsPropertyLinked(CustomPropertyManager propertyManager, string fieldName)
        {
            string valueOut;
            string resolvedValueOut;
            bool wasResolved;
            bool linkToSheet;
            propertyManager.Get6(fieldName, true, out valueOut, out resolvedValueOut, out wasResolved, out linkToSheet);
            return linkToSheet;
        }

        /// <summary>
        /// If GetBodyCount throws, the folder is treated as having bodies, so it is kept rather
        /// than dropped.
        /// </summary>
        private static bool HasBodies(BodyFolder cutListFolder)
        {
            try
            {
                return cutListFolder.GetBodyCount() > 0;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// The feature name serves as both id and display text. The integer cut-list type is cast
        /// straight to the enum, so values map by number.
        /// </summary>
        private static void CollectCutListItemsFromFeature(Feature feature, List<CutListItemInfo> items)
        {
            if (string.Equals(feature.GetTypeName2(), "CutListFolder", StringComparison.OrdinalIgnoreCase))
            {
                string name = feature.Name;
                BodyFolder bodyFolder = feature.GetSpecificFeature2() as BodyFolder;
                if (bodyFolder == null || !HasBodies(bodyFolder))
                {
                    return;
                }

                CutListItemType mappedCutListType = (CutListItemType)bodyFolder.GetCutListType();

                items.Add(new CutListItemInfo(name, name, mappedCutListType));
            }
        }

        /// <summary>
        /// The type name is compared case-insensitively but the feature name ordinally and
        /// case-sensitively; the first match in tree order wins.
        /// </summary>
        private static Feature FindCutListFeatureByName(ModelDoc2 model, string featureName)
        {
            Feature feature = model.FirstFeature();

            while (feature != null)
            {
                if (string.Equals(feature.GetTypeName2(), "CutListFolder", StringComparison.OrdinalIgnoreCase)
                    && string.Equals(feature.Name, featureName, StringComparison.Ordinal))
                {
                    return feature;
                }

                feature = feature.GetNextFeature();
            }

            return null;
        }

        /// <summary>
        /// Feeds only the not-found message, listing every top-level CutListFolder name whether or
        /// not it has bodies.
        /// </summary>
        private static List<string> CollectExistingCutListFeatureNames(ModelDoc2 model)
        {
            var names = new List<string>();
            Feature feature = model.FirstFeature();

            while (feature != null)
            {
                if (string.Equals(feature.GetTypeName2(), "CutListFolder", StringComparison.OrdinalIgnoreCase))
                {
                    names.Add(feature.Name);
                }

                feature = feature.GetNextFeature();
            }

            return names;
        }

        /// <summary>
        /// For example, id "X" in a part with folders "A" and "B" yields a message containing "A,
        /// B"; with no folders the list part is empty.
        /// </summary>
        private static InvalidOperationException CutListItemNotFoundException(ModelDoc2 model, string itemId)
        {
            List<string> existing = CollectExistingCutListFeatureNames(model);
            return new InvalidOperationException(
                Strings.Format("CutList.ItemNotFound", itemId, string.Join(", ", existing)));
        }
    }
}
