/*
 * Immutable description of the active document: its type, path parts and saved/sketch flags. The
 * constructor turns null strings into empty strings, so readers can test these properties for
 * emptiness without checking for null.
 */
using System;
using LORLETIA.ProjectAssistant.Domain.Enums;

namespace LORLETIA.ProjectAssistant.Domain.Models
{
    public sealed class ActiveDocumentInfo
    {
        public DocumentType Type { get; }
        public string FilePath { get; }
        public string FolderPath { get; }
        public string FileNameWithoutExtension { get; }
        public bool IsSaved { get; }
        public bool IsInSketch { get; }

        public ActiveDocumentInfo(
            DocumentType type,
            string filePath,
            string folderPath,
            string fileNameWithoutExtension,
            bool isSaved,
            bool isInSketch)
        {
            Type = type;
            FilePath = filePath ?? string.Empty;
            FolderPath = folderPath ?? string.Empty;
            FileNameWithoutExtension = fileNameWithoutExtension ?? string.Empty;
            IsSaved = isSaved;
            IsInSketch = isInSketch;
        }
    }
}
