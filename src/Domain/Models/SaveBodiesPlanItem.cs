namespace LORLETIA.ProjectAssistant.Domain.Models
{
    /// <summary>
    /// Immutable plan entry linking a cut-list folder and body to the name of the part to create,
    /// with nulls stored as empty.
    /// </summary>
    public sealed class SaveBodiesPlanItem
    {
        public string CutListFolderName { get; }
        public string BodyName { get; }
        public string PartName { get; }

        public SaveBodiesPlanItem(string cutListFolderName, string bodyName, string partName)
        {
            CutListFolderName = cutListFolderName ?? string.Empty;
            BodyName = bodyName ?? string.Empty;
            PartName = partName ?? string.Empty;
        }

        /// <summary>
        /// Returns a new item that keeps the folder and body and has only the part name replaced,
        /// so renaming never changes an existing item.
        /// </summary>
        public SaveBodiesPlanItem WithPartName(string partName)
            => new SaveBodiesPlanItem(CutListFolderName, BodyName, partName);
    }
}
