namespace LORLETIA.ProjectAssistant.Domain.Ports
{
    /// <summary>
    /// Defines operations for changing the active document view.
    /// </summary>
    public interface IActiveDocumentViewService
    {
        /// <summary>
        /// Determines whether the active document is a SOLIDWORKS part.
        /// </summary>
        /// <returns>
        /// True if the active document is a part; otherwise, false.
        /// </returns>
        bool HasActivePartDocument();

        /// <summary>
        /// Sets the active document view to isometric.
        /// </summary>
        void SetIsometricView();
    }
}
