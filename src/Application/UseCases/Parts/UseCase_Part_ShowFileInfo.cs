/*
 * Returns the active document's info for a caller to display, after checking that it is a saved
 * part.
 */
using System;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Domain.Ports;

namespace LORLETIA.ProjectAssistant.Application.UseCases.Parts
{
    public sealed class UseCase_Part_ShowFileInfo
    {
        private readonly IActiveDocumentGateway _activeDocumentGateway;

        public UseCase_Part_ShowFileInfo(IActiveDocumentGateway activeDocumentGateway)
        {
            if (activeDocumentGateway == null)
                throw new ArgumentNullException(nameof(activeDocumentGateway));

            _activeDocumentGateway = activeDocumentGateway;
        }

        /// <summary>
        /// Throws InvalidOperationException with localized text for a missing document, a non-part
        /// or an unsaved file. Unlike the other part commands, it does not reject a document that
        /// is in a sketch.
        /// </summary>
        public ActiveDocumentInfo Execute()
        {
            ActiveDocumentInfo document = _activeDocumentGateway.GetActiveDocument();
            if (document == null)
                throw new InvalidOperationException(Localization.Strings.Get("Common.NoActiveDocument"));

            if (document.Type != Domain.Enums.DocumentType.Part)
                throw new InvalidOperationException(Localization.Strings.Get("Common.MustBePart"));

            if (!document.IsSaved)
                throw new InvalidOperationException(Localization.Strings.Get("Common.MustBeSaved"));

            return document;
        }
    }
}
