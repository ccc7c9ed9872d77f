/*
 * Immutable summary of a standardization run: the folder and assembly it covered, whether
 * sub-assemblies were included, the counts, and a failure list that is never null.
 */
using System.Collections.Generic;

namespace LORLETIA.ProjectAssistant.Domain.Models
{
    public sealed class PartStandardizationResult
    {
        public string FolderPath { get; }
        public string AssemblyName { get; }
        public bool IncludeSubAssemblies { get; }
        /// <summary>
        /// The constructor stores the three counts as given and does not check that
        /// WithDrawingCount plus WithoutDrawingCount equals TotalProcessed.
        /// </summary>
        public int TotalProcessed { get; }
        public int WithDrawingCount { get; }
        public int WithoutDrawingCount { get; }
        public IReadOnlyList<PartStandardizationFailure> Failures { get; }

        public PartStandardizationResult(
            string folderPath,
            string assemblyName,
            bool includeSubAssemblies,
            int totalProcessed,
            int withDrawingCount,
            int withoutDrawingCount,
            IReadOnlyList<PartStandardizationFailure> failures)
        {
            FolderPath = folderPath ?? string.Empty;
            AssemblyName = assemblyName ?? string.Empty;
            IncludeSubAssemblies = includeSubAssemblies;
            TotalProcessed = totalProcessed;
            WithDrawingCount = withDrawingCount;
            WithoutDrawingCount = withoutDrawingCount;
            Failures = failures ?? new List<PartStandardizationFailure>();
        }
    }
}
