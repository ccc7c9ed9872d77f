/*
 * Saves the active SolidWorks drawing to disk, either as one file via SaveAs3 or as one file per
 * sheet. Both entry points get and type-check the active document through GetActiveDrawingModel,
 * which throws rather than returning null. Per-sheet export changes one user preference for the
 * whole loop and restores it in a finally block. It activates each sheet before saving, and
 * collects failure messages in a list instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LORLETIA.ProjectAssistant.Domain.Ports;
using LORLETIA.ProjectAssistant.Localization;
using SldWorks;
using SwConst;

namespace LORLETIA.ProjectAssistant.Infrastructure.SolidWorks
{
    /// <summary>
    /// SolidWorks adapter for active drawing exports.
    /// </summary>
    public sealed class SolidWorksDrawingExportGateway : IDrawingExportGateway
    {
        /// <summary>
        /// Preference id and the value it is set to during per-sheet export; the earlier value is
        /// read back and restored afterwards.
        /// </summary>
        private const int OverwriteSaveDialogPreference = 253;
        private const int ExportOverwriteSaveDialogBehavior = 0;

        private readonly ISldWorks _solidWorks;

        public SolidWorksDrawingExportGateway(ISldWorks solidWorks)
        {
            _solidWorks = solidWorks;
        }

        /// <summary>
        /// Saves the active drawing to the supplied output path using SolidWorks defaults.
        /// </summary>
        public void ExportActiveDrawing(string outputFilePath)
        {
            if (string.IsNullOrWhiteSpace(outputFilePath))
                throw new ArgumentException("Output file path cannot be null or empty.", nameof(outputFilePath));

            var model = GetActiveDrawingModel();

            // Any nonzero error code throws with the output path and the code.
            int errors = model.SaveAs3(
                outputFilePath,
                (int)swSaveAsVersion_e.swSaveAsCurrentVersion,
                (int)swSaveAsOptions_e.swSaveAsOptions_Silent);

            if (errors != 0)
                throw new InvalidOperationException(Strings.Format("DrawingExport.Failed", outputFilePath, errors));
        }

        /// <summary>
        /// Saves each sheet of the active drawing as a separate file.
        /// The file name is suffixed with a two-digit sheet number when the drawing
        /// has more than one sheet, with no suffix for single-sheet drawings.
        /// Returns a message for every file that could not be saved.
        /// </summary>
        public IReadOnlyList<string> ExportActiveDrawingAllSheets(string folderPath, string baseFileName, string extension)
        {
            if (string.IsNullOrWhiteSpace(folderPath))
                throw new ArgumentException("Folder path cannot be null or empty.", nameof(folderPath));

            if (string.IsNullOrWhiteSpace(baseFileName))
                throw new ArgumentException("Base file name cannot be null or empty.", nameof(baseFileName));

            if (string.IsNullOrWhiteSpace(extension))
                throw new ArgumentException("Extension cannot be null or empty.", nameof(extension));

            var model = GetActiveDrawingModel();
            var drawingDoc = (DrawingDoc)model;

            // A null result or a single sheet name leads to one file without a sheet suffix.
            string[] sheetNames = (string[])drawingDoc.GetSheetNames();
            var failures = new List<string>();

            // The previous value is read before the change so the finally block can restore it,
            // even if a save throws.
            int previousOverwriteBehavior = _solidWorks.GetUserPreferenceIntegerValue(OverwriteSaveDialogPreference);
            _solidWorks.SetUserPreferenceIntegerValue(
                OverwriteSaveDialogPreference,
                ExportOverwriteSaveDialogBehavior);

            try
            {
                if (sheetNames == null || sheetNames.Length <= 1)
                {
                    // The extension is appended after a dot, so it is passed without one; for
                    // example, base "Part" and "pdf" give "Part.pdf".
                    string filePath = Path.Combine(folderPath, baseFileName + "." + extension);
                    ExportCurrentSheet(model, filePath, failures);
                    return failures;
                }

                for (int i = 0; i < sheetNames.Length; i++)
                {
                    // Each sheet is made active before its save call.
                    drawingDoc.ActivateSheet(sheetNames[i]);

                    // The "00" format gives at least two digits, e.g. the third sheet becomes
                    // "Part_03.pdf" and a hundredth sheet "Part_100.pdf".
                    string fileName = baseFileName + "_" + (i + 1).ToString("00") + "." + extension;
                    string filePath = Path.Combine(folderPath, fileName);
                    ExportCurrentSheet(model, filePath, failures);
                }

                return failures;
            }
            finally
            {
                _solidWorks.SetUserPreferenceIntegerValue(
                    OverwriteSaveDialogPreference,
                    previousOverwriteBehavior);
            }
        }

        /// <summary>
        /// Throws a localized error when nothing is open or the active document is not a drawing.
        /// </summary>
        private ModelDoc2 GetActiveDrawingModel()
        {
            var model = _solidWorks.ActiveDoc as ModelDoc2;
            if (model == null)
                throw new InvalidOperationException(Strings.Get("Common.NoActiveDocument"));

            if (model.GetType() != (int)swDocumentTypes_e.swDocDRAWING)
                throw new InvalidOperationException(Strings.Get("Common.MustBeDrawing"));

            return model;
        }

        /// <summary>
        /// Has three outcomes: saved with the file present adds nothing; saved with no file adds a
        /// not-found message; not saved adds a message with the error and warning codes.
        /// </summary>
        private static void ExportCurrentSheet(ModelDoc2 model, string filePath, List<string> failures)
        {
            int errors = 0;
            int warnings = 0;

            bool saved = model.Extension.SaveAs(
                filePath,
                (int)swSaveAsVersion_e.swSaveAsCurrentVersion,
                (int)swSaveAsOptions_e.swSaveAsOptions_Silent,
                null,
                ref errors,
                ref warnings);

            string fileName = Path.GetFileName(filePath);

            // The file-existence check catches a reported success that left no file at the
            // expected path.
            if (saved && File.Exists(filePath))
                return;

            if (saved)
            {
                failures.Add(Strings.Format("DrawingExport.SheetNotFound", fileName));
                return;
            }

            failures.Add(Strings.Format("DrawingExport.SheetFailed", fileName, errors, warnings));
        }
    }
}
