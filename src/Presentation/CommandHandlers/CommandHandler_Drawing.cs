/*
 * Entry points for drawing commands. Each handler builds the SolidWorks gateways and a notifier
 * around the application it holds, wires them into a use case and runs it through ExecuteSafely.
 * New objects are created on every call, so nothing is kept between commands except the
 * application reference. ExecuteSafely turns an exception from a use case into a localized
 * "Common.UnexpectedError" message carrying the exception text.
 */
using System;
using LORLETIA.ProjectAssistant.Application.UseCases.Drawings;
using LORLETIA.ProjectAssistant.Infrastructure.SolidWorks;
using SldWorks;

namespace LORLETIA.ProjectAssistant.Presentation.CommandHandlers
{
    public class CommandHandler_Drawing
    {
        private readonly ISldWorks _swApp;

        public CommandHandler_Drawing(ISldWorks swApp)
        {
            _swApp = swApp;
        }

        /// <summary>
        /// The export commands pair the document gateway with the drawing export gateway.
        /// </summary>
        public void OnExportToPdf()
        {
            var activeDocumentGateway = new SolidWorksActiveDocumentGateway(_swApp);
            var drawingExportGateway = new SolidWorksDrawingExportGateway(_swApp);
            var userNotifier = new SolidWorksUserNotifier(_swApp);

            var useCase = new UseCase_Drawing_ExportToPdf(
                activeDocumentGateway,
                drawingExportGateway,
                userNotifier);

            ExecuteSafely(useCase.Execute);
        }

        public void OnExportToDwg()
        {
            var activeDocumentGateway = new SolidWorksActiveDocumentGateway(_swApp);
            var drawingExportGateway = new SolidWorksDrawingExportGateway(_swApp);
            var userNotifier = new SolidWorksUserNotifier(_swApp);

            var useCase = new UseCase_Drawing_ExportToDwg(
                activeDocumentGateway,
                drawingExportGateway,
                userNotifier);

            ExecuteSafely(useCase.Execute);
        }

        public void OnExportToDxf()
        {
            var activeDocumentGateway = new SolidWorksActiveDocumentGateway(_swApp);
            var drawingExportGateway = new SolidWorksDrawingExportGateway(_swApp);
            var userNotifier = new SolidWorksUserNotifier(_swApp);

            var useCase = new UseCase_Drawing_ExportToDxf(
                activeDocumentGateway,
                drawingExportGateway,
                userNotifier);

            ExecuteSafely(useCase.Execute);
        }

        /// <summary>
        /// View-creation commands take a view gateway in place of the export gateway.
        /// </summary>
        public void OnCreateBodyViews()
        {
            var activeDocumentGateway = new SolidWorksActiveDocumentGateway(_swApp);
            var drawingViewGateway = new SolidWorksDrawingViewGateway(_swApp);
            var userNotifier = new SolidWorksUserNotifier(_swApp);

            var useCase = new UseCase_Drawing_CreateBodyViews(
                activeDocumentGateway,
                drawingViewGateway,
                userNotifier);

            ExecuteSafely(useCase.Execute);
        }

        public void OnCreateFlatPatternViews()
        {
            var activeDocumentGateway = new SolidWorksActiveDocumentGateway(_swApp);
            var drawingViewGateway = new SolidWorksDrawingViewGateway(_swApp);
            var userNotifier = new SolidWorksUserNotifier(_swApp);

            var useCase = new UseCase_Drawing_CreateFlatPatternViews(
                activeDocumentGateway,
                drawingViewGateway,
                userNotifier);

            ExecuteSafely(useCase.Execute);
        }

        /// <summary>
        /// Catches every exception from the given action, so a failing use case shows a message
        /// instead of propagating to the caller.
        /// </summary>
        private void ExecuteSafely(System.Action execute)
        {
            try
            {
                execute();
            }
            catch (System.Exception ex)
            {
                // A fresh notifier is built because each command method keeps its own notifier
                // local.
                var userNotifier = new SolidWorksUserNotifier(_swApp);
                // The exception message fills the placeholder of the localized text; this call
                // sits outside the try, so a failure here does propagate.
                userNotifier.ShowMessage(Localization.Strings.Format(
                    "Common.UnexpectedError", ex.Message));
            }
        }
    }
}
