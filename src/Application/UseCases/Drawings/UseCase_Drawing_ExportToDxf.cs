/*
 * Exports all sheets of the active drawing as DXF once the user confirms, placing the output in
 * the drawing's folder under its base name. Guards in Execute require an open, saved drawing and
 * throw a localized InvalidOperationException otherwise. The export gateway receives the folder,
 * the base name and "dxf", and the list of paths it returns decides which success message appears.
 */
using System;
using System.Collections.Generic;
using Strings = LORLETIA.ProjectAssistant.Localization.Strings;
using LORLETIA.ProjectAssistant.Application;
using LORLETIA.ProjectAssistant.Domain.Enums;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Domain.Ports;

namespace LORLETIA.ProjectAssistant.Application.UseCases.Drawings
{
    public sealed class UseCase_Drawing_ExportToDxf
    {
        private readonly IActiveDocumentGateway _activeDocumentGateway;
        private readonly IDrawingExportGateway _drawingExportGateway;
        private readonly IUserNotifier _userNotifier;

        private static string ConfirmationMessage { get { return Strings.Get("DrawingExport.ConfirmDxf"); } }
        private static string SuccessMessage { get { return Strings.Get("DrawingExport.SuccessDxf"); } }

        public UseCase_Drawing_ExportToDxf(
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
            // Read once; all later checks and the export use this snapshot's folder and name.
            ActiveDocumentInfo activeDocument = _activeDocumentGateway.GetActiveDocument();

            if (activeDocument == null)
            {
                throw new InvalidOperationException(Strings.Get("Common.NoActiveDocument"));
            }

            if (activeDocument.Type != DocumentType.Drawing)
            {
                throw new InvalidOperationException(Strings.Get("Common.MustBeDrawing"));
            }

            // Checked before the confirmation prompt, so an unsaved drawing never reaches the
            // question.
            if (!activeDocument.IsSaved)
            {
                throw new InvalidOperationException(Strings.Get("Common.MustBeSaved"));
            }

            // A No answer ends Execute without any notification.
            bool userConfirmedExport = _userNotifier.Confirm(ConfirmationMessage);
            if (!userConfirmedExport)
            {
                return;
            }

            // This is the same gateway call as the DWG export, differing only in the format
            // string.
            IReadOnlyList<string> exportedFiles = _drawingExportGateway.ExportActiveDrawingAllSheets(
                activeDocument.FolderPath,
                activeDocument.FileNameWithoutExtension,
                "dxf");

            // Returned paths are appended to the success text one per line, separated from it by a
            // blank line.
            if (exportedFiles.Count > 0)
            {
                _userNotifier.ShowMessage(SuccessMessage + Environment.NewLine + Environment.NewLine
                    + string.Join(Environment.NewLine, exportedFiles));
                return;
            }

            // Zero returned paths falls back to the plain success notice rather than a warning.
            _userNotifier.ShowSuccessMessage(SuccessMessage);
        }
    }
}
