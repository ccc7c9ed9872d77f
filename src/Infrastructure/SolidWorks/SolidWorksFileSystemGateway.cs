/*
 * Small file-system helpers: open a folder in Windows Explorer, create a folder when it is absent,
 * and check for a file while treating blank paths as missing.
 */
using System.Diagnostics;
using System.IO;
using LORLETIA.ProjectAssistant.Domain.Ports;

namespace LORLETIA.ProjectAssistant.Infrastructure.SolidWorks
{
    public sealed class SolidWorksFileSystemGateway : IFileSystemGateway
    {
        public void OpenFolder(string folderPath)
        {
            Process.Start("explorer.exe", folderPath);
        }

        public void EnsureFolderExists(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(folderPath);
            }
        }

        public bool FileExists(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return false;
            }

            return File.Exists(filePath);
        }
    }
}
