/*
 * Exports the active part as an IGES file beside the part once the user confirms. Execute checks
 * that a saved part is open and not in a sketch, asks for confirmation and builds the destination
 * path. It then calls the export gateway and shows a success message.
 */
using System;
using System.IO;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Domain.Ports;

namespace LORLETIA.ProjectAssistant.Application.UseCases.Parts
{
    public sealed class UseCase_Part_ExportToIges
    {
        private readonly IActiveDocumentGateway _activeDocumentGateway;
        private readonly IPartExportGateway _partExportGateway;
        private readonly IUserNotifier _userNotifier;

        private static string ConfirmationMessage => Localization.Strings.Get("Iges.Confirm");

        private static string SuccessMessage => Localization.Strings.Get("Iges.Success");

        public UseCase_Part_ExportToIges(
            IActiveDocumentGateway activeDocumentGateway,
            IPartExportGateway partExportGateway,
            IUserNotifier userNotifier)
        {
            if (activeDocumentGateway == null)
                throw new ArgumentNullException(nameof(activeDocumentGateway));
            if (partExportGateway == null)
                throw new ArgumentNullException(nameof(partExportGateway));
            if (userNotifier == null)
                throw new ArgumentNullException(nameof(userNotifier));

            _activeDocumentGateway = activeDocumentGateway;
            _partExportGateway = partExportGateway;
            _userNotifier = userNotifier;
        }

        public void Execute()
        {
            ActiveDocumentInfo document = _activeDocumentGateway.GetActiveDocument();
            if (document == null)
                throw new InvalidOperationException(Localization.Strings.Get("Common.NoActiveDocument"));

            if (document.Type != Domain.Enums.DocumentType.Part)
                throw new InvalidOperationException(Localization.Strings.Get("Common.MustBePart"));

            if (document.IsInSketch)
                throw new InvalidOperationException(Localization.Strings.Get("Common.InSketch"));

            if (!document.IsSaved)
                throw new InvalidOperationException(Localization.Strings.Get("Common.MustBeSaved"));

            // Declining returns without exporting or showing any message.
            bool confirmed = _userNotifier.Confirm(ConfirmationMessage);
            if (!confirmed)
                return;

            // The output uses the part's folder and base name with an .igs extension, so part
            // Frame in folder F becomes F combined with Frame.igs. This method does not check
            // whether that file already exists.
            string destinationPath = Path.Combine(
                document.FolderPath,
                document.FileNameWithoutExtension + ".igs");

            _partExportGateway.ExportActiveModel(destinationPath);
            // Unlike the flat pattern export, this success message has no timeout and reports no
            // counts. It is reached only if the export call returned without throwing.
            _userNotifier.ShowSuccessMessage(SuccessMessage);
        }
    }
}
