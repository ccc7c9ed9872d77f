/*
 * Checks whether SolidWorks' active document is a part and, for a part only, turns its view to the
 * standard isometric orientation, fits and redraws it; each call reads ActiveDoc afresh and no
 * other state is kept.
 */
using LORLETIA.ProjectAssistant.Domain.Ports;
using SldWorks;
using SwConst;

namespace LORLETIA.ProjectAssistant.Infrastructure.SolidWorks.Services
{
    public class ActiveDocumentViewService : IActiveDocumentViewService
    {
        private readonly ISldWorks _swApp;

        public ActiveDocumentViewService(ISldWorks swApp)
        {
            _swApp = swApp;
        }

        public bool HasActivePartDocument()
        {
            // A null application or an active document that isn't a model both end up as null
            // here, so the method returns false.
            IModelDoc2 activeDocument = _swApp?.ActiveDoc as IModelDoc2;
            return activeDocument != null && activeDocument.GetType() == (int)swDocumentTypes_e.swDocPART;
        }

        public void SetIsometricView()
        {
            IModelDoc2 activeDocument = _swApp?.ActiveDoc as IModelDoc2;
            if (activeDocument == null)
            {
                return;
            }

            if (activeDocument.GetType() != (int)swDocumentTypes_e.swDocPART)
            {
                return;
            }

            activeDocument.ShowNamedView2(
                "*Isometric",
                (int)swStandardViews_e.swIsometricView);

            // Zoom-to-fit runs after the orientation change so the whole part is framed in the new
            // direction before the redraw.
            activeDocument.ViewZoomtofit2();
            activeDocument.GraphicsRedraw2();
        }
    }
}
