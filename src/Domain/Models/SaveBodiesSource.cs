/*
 * Immutable input for save-bodies planning: the component, its part file and folder, whether it is
 * lightweight, its solid body count and its cut-list entries. Null strings become empty and a null
 * entry list becomes empty. SolidBodyCount is stored separately and is not derived from
 * CutListEntries.Count.
 */
using System.Collections.Generic;

namespace LORLETIA.ProjectAssistant.Domain.Models
{
    public sealed class SaveBodiesSource
    {
        public string ComponentName { get; }
        public string PartFilePath { get; }
        public string PartFolderPath { get; }
        public bool IsLightweight { get; }
        public int SolidBodyCount { get; }
        public IReadOnlyList<SaveBodiesCutListEntry> CutListEntries { get; }

        public SaveBodiesSource(
            string componentName,
            string partFilePath,
            string partFolderPath,
            bool isLightweight,
            int solidBodyCount,
            IReadOnlyList<SaveBodiesCutListEntry> cutListEntries)
        {
            ComponentName = componentName ?? string.Empty;
            PartFilePath = partFilePath ?? string.Empty;
            PartFolderPath = partFolderPath ?? string.Empty;
            IsLightweight = isLightweight;
            SolidBodyCount = solidBodyCount;
            CutListEntries = cutListEntries ?? new List<SaveBodiesCutListEntry>();
        }
    }
}
