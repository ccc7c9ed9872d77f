/*
 * Creates flat pattern views in the active drawing from the currently selected view and tells the
 * user how many succeeded. Execute requires a drawing, has the drawing view gateway create the
 * views, and passes its result to NotifyResult. NotifyResult compares the bodies found with the
 * views created to pick one of four messages.
 */
using System;
using LORLETIA.ProjectAssistant.Application;
using LORLETIA.ProjectAssistant.Domain.Enums;
using LORLETIA.ProjectAssistant.Domain.Ports;
using Strings = LORLETIA.ProjectAssistant.Localization.Strings;

namespace LORLETIA.ProjectAssistant.Application.UseCases.Drawings
{
    public sealed class UseCase_Drawing_CreateFlatPatternViews
    {
        private const int SuccessMessageSeconds = 5;

        private readonly IActiveDocumentGateway _activeDocumentGateway;
        private readonly IDrawingViewGateway _drawingViewGateway;
        private readonly IUserNotifier _userNotifier;

        private static string NoSheetMetalBodiesMessage { get { return Strings.Get("FlatViews.NoSheetMetalBodies"); } }
        private static string NoViewsCreatedHint { get { return Strings.Get("FlatViews.Hint"); } }
        private static string SuccessMessage { get { return Strings.Get("FlatViews.Success"); } }

        public UseCase_Drawing_CreateFlatPatternViews(
            IActiveDocumentGateway activeDocumentGateway,
            IDrawingViewGateway drawingViewGateway,
            IUserNotifier userNotifier)
        {
            if (activeDocumentGateway == null)
            {
                throw new ArgumentNullException("activeDocumentGateway");
            }

            if (drawingViewGateway == null)
            {
                throw new ArgumentNullException("drawingViewGateway");
            }

            if (userNotifier == null)
            {
                throw new ArgumentNullException("userNotifier");
            }

            _activeDocumentGateway = activeDocumentGateway;
            _drawingViewGateway = drawingViewGateway;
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

            // Selection is handled inside the gateway; this class only sees the returned counts
            // and body names.
            Domain.Models.CreateFlatPatternViewsResult result =
                _drawingViewGateway.CreateFlatPatternViewsFromSelectedView();

            NotifyResult(result);
        }

        /// <summary>
        /// Checks run from worst outcome to best, and the first match shows its message and
        /// returns.
        /// </summary>
        private void NotifyResult(Domain.Models.CreateFlatPatternViewsResult result)
        {
            // Zero sheet metal bodies gets a plain warning with no body list.
            if (result.SheetMetalBodiesFound == 0)
            {
                _userNotifier.ShowWarningMessage(NoSheetMetalBodiesMessage);
                return;
            }

            // When nothing was created, the message states how many bodies were found, lists
            // FailedBodyNames one per line and ends with the hint.
            if (result.ViewsCreated == 0)
            {
                string failureMessage =
                    Strings.Format("FlatViews.NoneCreated", result.SheetMetalBodiesFound) + "\n\n" +
                    string.Join("\n", result.FailedBodyNames) + "\n\n" + NoViewsCreatedHint;
                _userNotifier.ShowWarningMessage(failureMessage);
                return;
            }

            // Example: 4 bodies found and 3 views created gives the partial message with 3 and 4
            // filled in, the failed names listed and the hint. Equal counts, or more views than
            // bodies, fall through to success.
            if (result.ViewsCreated < result.SheetMetalBodiesFound)
            {
                string partialMessage =
                    Strings.Format("FlatViews.Partial", result.ViewsCreated, result.SheetMetalBodiesFound) +
                    "\n\n" + Strings.Get("FlatViews.FailedBodies") + "\n" +
                    string.Join("\n", result.FailedBodyNames) + "\n\n" + NoViewsCreatedHint;
                _userNotifier.ShowWarningMessage(partialMessage);
                return;
            }

            // The success note is shown for five seconds.
            _userNotifier.ShowTimedSuccessMessage(SuccessMessage, SuccessMessageSeconds);
        }
    }
}
