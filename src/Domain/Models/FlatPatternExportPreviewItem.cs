/*
 * Holds a cut-list item's name and two export names that have already been prepared, one with the
 * quantity and one without. Nothing here builds the names; GetExportName only picks one of them.
 */
namespace LORLETIA.ProjectAssistant.Domain.Models
{
    public sealed class FlatPatternExportPreviewItem
    {
        public string ItemName { get; }
        public string ExportNameWithoutQuantity { get; }
        public string ExportNameWithQuantity { get; }

        public FlatPatternExportPreviewItem(
            string itemName,
            string exportNameWithoutQuantity,
            string exportNameWithQuantity)
        {
            ItemName = itemName ?? string.Empty;
            ExportNameWithoutQuantity = exportNameWithoutQuantity ?? string.Empty;
            ExportNameWithQuantity = exportNameWithQuantity ?? string.Empty;
        }

        /// <summary>
        /// A true argument returns the name with the quantity and false returns the name without
        /// it; either may be empty if null was passed in.
        /// </summary>
        public string GetExportName(bool includeQuantity)
        {
            return includeQuantity
                ? ExportNameWithQuantity
                : ExportNameWithoutQuantity;
        }
    }
}
