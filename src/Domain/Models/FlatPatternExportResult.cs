/*
 * Immutable pair of counts from a flat-pattern export; the constructor does not compare them, so
 * ExportedCount is not limited by SheetItemsFound.
 */
namespace LORLETIA.ProjectAssistant.Domain.Models
{
    public sealed class FlatPatternExportResult
    {
        public int SheetItemsFound { get; }
        public int ExportedCount { get; }

        public FlatPatternExportResult(int sheetItemsFound, int exportedCount)
        {
            SheetItemsFound = sheetItemsFound;
            ExportedCount = exportedCount;
        }
    }
}
