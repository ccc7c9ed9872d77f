/*
 * Immutable choices for a flat-pattern export: the output formats, whether file names carry the
 * quantity, and where files go. Each flag is stored as given, with no check of one flag against
 * another.
 */
namespace LORLETIA.ProjectAssistant.Domain.Models
{
    public sealed class ExportFlatPatternsOptions
    {
        public bool ExportAsDwg { get; }
        public bool ExportAsDxf { get; }
        public bool IncludeQuantityInFileName { get; }
        public bool ExportToSeparateFolder { get; }
        public bool ExportToCustomFolder { get; }
        public string CustomFolderPath { get; }

        public ExportFlatPatternsOptions(
            bool exportAsDwg,
            bool exportAsDxf,
            bool includeQuantityInFileName,
            bool exportToSeparateFolder,
            bool exportToCustomFolder,
            string customFolderPath)
        {
            ExportAsDwg = exportAsDwg;
            ExportAsDxf = exportAsDxf;
            IncludeQuantityInFileName = includeQuantityInFileName;
            ExportToSeparateFolder = exportToSeparateFolder;
            ExportToCustomFolder = exportToCustomFolder;
            // Null becomes empty, so an unset custom folder reads as an empty string whatever
            // ExportToCustomFolder says.
            CustomFolderPath = customFolderPath ?? string.Empty;
        }
    }
}
