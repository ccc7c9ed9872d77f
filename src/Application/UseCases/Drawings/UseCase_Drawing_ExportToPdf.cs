/*
 * Exports the active drawing to a single PDF beside it after the user confirms. Execute requires
 * an open, saved drawing and asks for confirmation. It then derives the PDF path from the
 * drawing's file path, hands that path to the export gateway and shows a success message.
 */
using System;
using System.IO;
using Strings = LORLETIA.ProjectAssistant.Localization.Strings;
using LORLETIA.ProjectAssistant.Application;
using LORLETIA.ProjectAssistant.Domain.Enums;
using LORLETIA.ProjectAssistant.Domain.Ports;

namespace LORLETIA.ProjectAssistant.Application.UseCases.Drawings
{
    public sealed class UseCase_Drawing_ExportToPdf
    {
        private readonly IActiveDocumentGateway _activeDocumentGateway;
        private readonly IDrawingExportGateway _drawingExportGateway;
        private readonly IUserNotifier _userNotifier;

        private static string ConfirmationMessage { get { return Strings.Get("DrawingExport.ConfirmPdf"); } }
        private static string SuccessMessage { get { return Strings.Get("DrawingExport.SuccessPdf"); } }

        public UseCase_Drawing_ExportToPdf(
            IActiveDocumentGateway activeDocumentGateway,
            IDrawingExportGateway drawingExportGateway,
            IUserNotifier userNotifier)
        {
            if (activeDocumentGateway == null)
            {
                throw new ArgumentNullException("activeDocumentGateway");
            }

            if (drawingExportGateway == null)
            {
                throw new ArgumentNullException("drawingExportGateway");
            }

            if (userNotifier == null)
            {
                throw new ArgumentNullException("userNotifier");
            }

            _activeDocumentGateway = activeDocumentGateway;
            _drawingExportGateway = drawingExportGateway;
            _userNotifier = userNotifier;
        }

        public void Execute()
        {
            Domain.Models.ActiveDocumentInfo activeDocument = _activeDocumentGateway.GetActiveDocument();

            if (activeDocument == null)
            {
                throw new InvalidOperationException(Strings.Get("Common.NoActiveDocument"));
            }

            if (activeDocument.Type != DocumentType.Drawing)
            {
                throw new InvalidOperationException(Strings.Get("Common.MustBeDrawing"));
            }

            // Rejected before the prompt, so an unsaved drawing never asks for confirmation.
            if (!activeDocument.IsSaved)
            {
                throw new InvalidOperationException(Strings.Get("Common.MustBeSaved"));
            }

            // Declining exits without exporting or notifying.
            bool userConfirmedExport = _userNotifier.Confirm(ConfirmationMessage);
            if (!userConfirmedExport)
            {
                return;
            }

            // Path.ChangeExtension swaps only the last extension; for example, Bracket.SLDDRW
            // becomes Bracket.pdf in the same folder.
            string pdfPath = Path.ChangeExtension(activeDocument.FilePath, ".pdf");

            // Unlike the DWG and DXF exports, one full path goes in and nothing comes back, so the
            // success message never lists files.
            _drawingExportGateway.ExportActiveDrawing(pdfPath);

            // Shown whenever the export call returns without throwing.
            _userNotifier.ShowSuccessMessage(SuccessMessage);
        }
    }
}
