using System.Collections.Generic;

namespace LORLETIA.ProjectAssistant.Domain.Ports
{
    /// <summary>
    /// Defines operations for managing inserted 3D parts and sub-assemblies in an assembly.
    /// </summary>
    public interface IInsertedPartsGateway
    {
        /// <summary>
        /// Returns the names of all inserted components and sub-assemblies currently marked as out of date.
        /// </summary>
        IReadOnlyList<string> GetOutOfDateInsertedPartNames();

        /// <summary>
        /// Updates the external source file reference of every component in the top-level assembly,
        /// leaving any unchanged external references alone.
        /// </summary>
        void UpdateAllExternalFileReferences();
    }
}
