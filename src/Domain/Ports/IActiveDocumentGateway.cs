using LORLETIA.ProjectAssistant.Domain.Models;

namespace LORLETIA.ProjectAssistant.Domain.Ports
{
    /// <summary>
    /// Defines operations for reading the active SOLIDWORKS document.
    /// </summary>
    public interface IActiveDocumentGateway
    {
        /// <summary>
        /// Gets basic information about the active document.
        /// </summary>
        /// <returns>Information about the active document.</returns>
        ActiveDocumentInfo GetActiveDocument();
    }
}
