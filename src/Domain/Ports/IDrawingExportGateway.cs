using System.Collections.Generic;

namespace LORLETIA.ProjectAssistant.Domain.Ports
{
    /// <summary>
    /// Defines operations for exporting the active drawing document.
    /// </summary>
    public interface IDrawingExportGateway
    {
        /// <summary>
        /// Exports the active drawing document to the specified output path.
        /// </summary>
        /// <param name="outputFilePath">The full path of the exported file.</param>
        void ExportActiveDrawing(string outputFilePath);

        /// <summary>
        /// Exports every sheet of the active DrawingDoc as-is (no per-sheet scaling, view selection, or view
        /// rotation). Each sheet gets a file name suffixed with a sanitized form of the sheet name, so a
        /// multi-sheet .dwg (AutoCAD layouts) shows up as one sheet per layout when imported into Illustrator —
        /// instead of SOLIDWORKS's default behavior of cramming into separate viewports on a single sheet.
        /// If the drawing has only one sheet, falls back to a single export at <c>Path.Combine(folderPath,
        /// baseFileName + extension)</c> with no suffix, preserving the previously-exported file name for the
        /// common single-sheet case.
        /// </summary>
        /// <param name="folderPath">Gets or sets the output folder.</param>
        /// <param name="baseFileName">Gets or sets the base file name.</param>
        /// <param name="extension">Gets or sets the export extension, including the leading dot.</param>
        /// <returns>The actual saved file paths, one per exported sheet, in sheet order.</returns>
        IReadOnlyList<string> ExportActiveDrawingAllSheets(string folderPath, string baseFileName, string extension);
    }
}
