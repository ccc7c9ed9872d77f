namespace LORLETIA.ProjectAssistant.Domain.Ports
{
    /// <summary>
    /// Defines operations for working with components in an assembly.
    /// </summary>
    public interface IAssemblyComponentGateway
    {
        /// <summary>
        /// Moves the selected component to the origin of the active assembly.
        /// </summary>
        void MoveSelectedComponentToOrigin();

        /// <summary>
        /// Fixes the selected component to the origin of the active assembly.
        /// </summary>
        void FixSelectedComponentToOrigin();
    }
}
