/*
 * Runs the create-body-views command on the active drawing and tells the user how it went. Execute
 * checks that a drawing is open, asks the drawing view gateway to build views from the selected
 * view, and passes the returned counts to NotifyResult, which picks one of four messages. A failed
 * precondition is thrown as an InvalidOperationException with localized text for the caller to
 * show.
 */
using System;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Domain.Ports;

namespace LORLETIA.ProjectAssistant.Application.UseCases.Drawings
{
    public sealed class UseCase_Drawing_CreateBodyViews
    {
        /// <summary>
        /// How long, in seconds, the success message stays up before it closes by itself.
        /// </summary>
        private const int SuccessMessageSeconds = 5;

        private readonly IActiveDocumentGateway _activeDocumentGateway;
        private readonly IDrawingViewGateway _drawingViewGateway;
        private readonly IUserNotifier _userNotifier;

        public UseCase_Drawing_CreateBodyViews(
            IActiveDocumentGateway activeDocumentGateway,
            IDrawingViewGateway drawingViewGateway,
            IUserNotifier userNotifier)
        {
            if (activeDocumentGateway == null)
                throw new ArgumentNullException(nameof(activeDocumentGateway));
            if (drawingViewGateway == null)
                throw new ArgumentNullException(nameof(drawingViewGateway));
            if (userNotifier == null)
                throw new ArgumentNullException(nameof(userNotifier));

            _activeDocumentGateway = activeDocumentGateway;
            _drawingViewGateway = drawingViewGateway;
            _userNotifier = userNotifier;
        }

        public void Execute()
        {
            // Both checks run before the gateway call, so no view is attempted unless a drawing is
            // active.
            ActiveDocumentInfo document = _activeDocumentGateway.GetActiveDocument();
            if (document == null)
                throw new InvalidOperationException(Localization.Strings.Get("Common.NoActiveDocument"));

            if (document.Type != Domain.Enums.DocumentType.Drawing)
                throw new InvalidOperationException(Localization.Strings.Get("Common.MustBeDrawing"));

            CreateBodyViewsResult result = _drawingViewGateway.CreateBodyViewsFromSelectedView();
            NotifyResult(result);
        }

        /// <summary>
        /// The order of checks matters: no bodies found is tested first so that it is not reported
        /// as zero views created. For example, 6 bodies and 4 views gives the partial warning with
        /// 4 and 6, followed by the failed body names one per line. A created count at or above the
        /// found count falls through to success.
        /// </summary>
        private void NotifyResult(CreateBodyViewsResult result)
        {
            if (result.CutListBodiesFound == 0)
            {
                _userNotifier.ShowWarningMessage(Localization.Strings.Get("BodyViews.NoCutListBodies"));
                return;
            }

            if (result.ViewsCreated == 0)
            {
                _userNotifier.ShowWarningMessage(
                    Localization.Strings.Format("BodyViews.NoneCreated", result.CutListBodiesFound) + "\n\n"
                    + string.Join("\n", result.FailedBodyNames));
                return;
            }

            if (result.ViewsCreated < result.CutListBodiesFound)
            {
                _userNotifier.ShowWarningMessage(
                    Localization.Strings.Format("BodyViews.Partial", result.ViewsCreated, result.CutListBodiesFound) + "\n\n"
                    + Localization.Strings.Get("FlatViews.FailedBodies") + "\n"
                    + string.Join("\n", result.FailedBodyNames));
                return;
            }

            _userNotifier.ShowTimedSuccessMessage(Localization.Strings.Get("BodyViews.Success"), SuccessMessageSeconds);
        }
    }
}
