using LORLETIA.ProjectAssistant.Domain.Models;

namespace LORLETIA.ProjectAssistant.Domain.Ports
{
    /// <summary>
    /// Defines operations for standardizing parts in an assembly.
    /// </summary>
    public interface IAssemblyStandardizationGateway
    {
        /// <summary>
        /// Standardizes eligible parts in the active assembly.
        /// </summary>
        /// <param name="options">Options controlling standardization behavior.</param>
        /// <returns>The result of the standardization process.</returns>
        PartStandardizationResult StandardizeParts(PartStandardizationOptions options);

        /// <summary>
        /// Counts lightweight sub assemblies in the active assembly.
        /// </summary>
        /// <returns>The number of lightweight sub assemblies.</returns>
        int CountLightweightSubAssemblies();

        /// <summary>
        /// Resolves lightweight sub assemblies in the active assembly.
        /// </summary>
        void ResolveLightweightComponents();
    }
}
