namespace LORLETIA.ProjectAssistant.Domain.Ports
{
    /// <summary>
    /// Defines file-system operations used by application workflows.
    /// </summary>
    public interface IFileSystemGateway
    {
        /// <summary>
        /// Opens a folder in Windows Explorer.
        /// </summary>
        /// <param name="folderPath">Gets or sets the folder path to open.</param>
        void OpenFolder(string folderPath);

        /// <summary>
        /// Creates a folder when it does not already exist.
        /// </summary>
        /// <param name="folderPath">Gets or sets the folder path to create.</param>
        void EnsureFolderExists(string folderPath);

        /// <summary>
        /// Determines whether a file exists.
        /// </summary>
        /// <param name="filePath">Gets or sets the file path to check.</param>
        /// <returns>True when the file exists; otherwise, false.</returns>
        bool FileExists(string filePath);
    }
}
