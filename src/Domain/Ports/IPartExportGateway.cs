namespace LORLETIA.ProjectAssistant.Domain.Ports
{
    /// <summary>
    /// Defines operations for exporting the active part model.
    /// </summary>
    public interface IPartExportGateway
    {
        /// <summary>
        /// Exports the active part model to the specified output path.
        /// </summary>
        /// <param name="outputFilePath">The full path of the exported file.</param>
        void ExportActiveModel(string outputFilePath);
    }
}
