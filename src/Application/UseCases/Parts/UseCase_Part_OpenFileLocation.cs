/*
 * Opens the active document's folder in the file system. Execute accepts any known document type,
 * not just parts, but requires that the document is saved and not in a sketch. It then passes the
 * document's folder path to the file system gateway.
 */
using System;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Domain.Ports;

namespace LORLETIA.ProjectAssistant.Application.UseCases.Parts
{
    public sealed class UseCase_Part_OpenFileLocation
    {
        private readonly IActiveDocumentGateway _activeDocumentGateway;
        private readonly IFileSystemGateway _fileSystemGateway;

        public UseCase_Part_OpenFileLocation(
            IActiveDocumentGateway activeDocumentGateway,
            IFileSystemGateway fileSystemGateway)
        {
            if (activeDocumentGateway == null)
                throw new ArgumentNullException(nameof(activeDocumentGateway));
            if (fileSystemGateway == null)
                throw new ArgumentNullException(nameof(fileSystemGateway));

            _activeDocumentGateway = activeDocumentGateway;
            _fileSystemGateway = fileSystemGateway;
        }

        public void Execute()
        {
            ActiveDocumentInfo document = _activeDocumentGateway.GetActiveDocument();
            if (document == null)
                throw new InvalidOperationException(Localization.Strings.Get("Common.NoActiveDocument"));

            // An Unknown document type is reported with the same no-active-document message as a
            // null document.
            if (document.Type == Domain.Enums.DocumentType.Unknown)
                throw new InvalidOperationException(Localization.Strings.Get("Common.NoActiveDocument"));

            if (document.IsInSketch)
                throw new InvalidOperationException(Localization.Strings.Get("Common.InSketch"));

            // An unsaved document is rejected before its folder path is used.
            if (!document.IsSaved)
                throw new InvalidOperationException(Localization.Strings.Get("Common.MustBeSaved"));

            _fileSystemGateway.OpenFolder(document.FolderPath);
        }
    }
}
