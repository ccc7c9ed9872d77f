/*
 * Immutable pair of a cut-list folder name and a body name, with nulls stored as empty.
 */
namespace LORLETIA.ProjectAssistant.Domain.Models
{
    public sealed class SaveBodiesCutListEntry
    {
        public string FolderName { get; }
        public string BodyName { get; }

        public SaveBodiesCutListEntry(string folderName, string bodyName)
        {
            FolderName = folderName ?? string.Empty;
            BodyName = bodyName ?? string.Empty;
        }
    }
}
