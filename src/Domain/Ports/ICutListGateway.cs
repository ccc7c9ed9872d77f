using LORLETIA.ProjectAssistant.Domain.Models;
using System.Collections.Generic;

namespace LORLETIA.ProjectAssistant.Domain.Ports
{
    /// <summary>
    /// Defines operations for working with SOLIDWORKS cut lists.
    /// </summary>
    public interface ICutListGateway
    {
        /// <summary>
        /// Gets every cut-list item in the active multibody part.
        /// </summary>
        IReadOnlyList<CutListItemInfo> GetCutListItems();

        /// <summary>
        /// Gets the configuration-specific properties resolved for a cut-list item.
        /// </summary>
        /// <param name="itemId">Gets the SOLIDWORKS Item ID of the cut-list item.</param>
        CutListItemProperties GetItemProperties(string itemId);

        /// <summary>
        /// Sets cut-list item custom properties for the active configuration.
        /// </summary>
        /// <param name="itemId">Gets the SOLIDWORKS Item ID of the cut-list item.</param>
        /// <param name="properties">Gets the property names and values to assign.</param>
        void SetCustomProperties(string itemId, IReadOnlyList<CutListCustomProperty> properties);

        /// <summary>
        /// Renames cut-list items by Item ID.
        /// </summary>
        /// <param name="itemIds">Gets or sets the Item IDs of the cut-list items to rename.</param>
        /// <param name="newNames">Gets or sets the target name for each corresponding cut-list item.</param>
        void RenameCutListItems(IReadOnlyList<string> itemIds, IReadOnlyList<string> newNames);

        /// <summary>
        /// Gets the export file name for a cut-list item's flat pattern border, including the nested sheet
        /// or tube that owns the loop when this is an "In sheet" or "In tube" cut-list folder.
        /// </summary>
        /// <param name="itemId">Gets the SOLIDWORKS Item ID of the cut-list item.</param>
        /// <param name="includeQuantityInFileName">Determines whether to include quantity in the name.</param>
        string GetExportName(string itemId, bool includeQuantityInFileName);

        /// <summary>
        /// Exports flat pattern border geometry for the active configuration's cut-list items.
        /// </summary>
        /// <param name="exportFolderPath">Gets or sets the folder path where geometry files are saved.</param>
        /// <param name="includeQuantityInFileName">Determines whether to include cut-list quantity in file names.</param>
        /// <param name="exportAsDwg">Determines whether to export flat pattern border geometry as DWG.</param>
        /// <param name="exportAsDxf">Determines whether to export flat pattern border geometry as DXF.</param>
        FlatPatternExportResult ExportFlatPatterns(string exportFolderPath, bool includeQuantityInFileName, bool exportAsDwg, bool exportAsDxf);
    }
}
