/*
 * Switches the active part to the isometric view, and does nothing when no part document is
 * active; the view service does both the check and the change.
 */
using LORLETIA.ProjectAssistant.Domain.Ports;

namespace LORLETIA.ProjectAssistant.Application.UseCases.Parts
{
    public class UseCase_Part_SetIsometricView
    {
        private readonly IActiveDocumentViewService _viewService;

        public UseCase_Part_SetIsometricView(IActiveDocumentViewService viewService)
        {
            _viewService = viewService;
        }

        public void Execute()
        {
            if (!_viewService.HasActivePartDocument())
                return;

            _viewService.SetIsometricView();
        }
    }
}
