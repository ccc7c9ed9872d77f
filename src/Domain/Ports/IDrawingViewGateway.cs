using LORLETIA.ProjectAssistant.Domain.Models;

namespace LORLETIA.ProjectAssistant.Domain.Ports
{
    /// <summary>
    /// Defines operations for adding configuration-specific views to drawings.
    /// </summary>
    public interface IDrawingViewGateway
    {
        /// <summary>
        /// Creates a flat-pattern view for one configuration on each sheet selected by the single selected
        /// drawing view's True/False configuration matrix.
        /// </summary>
        /// <returns>The number of generated views and skipped configurations.</returns>
        CreateFlatPatternViewsResult CreateFlatPatternViewsFromSelectedView();

        /// <summary>
        /// Creates a body view for each sheet-metal body configuration, in cut-list folder order, on each
        /// sheet selected by the single selected drawing view's True/False configuration matrix. Each
        /// generated view shows only its own body, using the preferred ANSI Third-Angle layout, then rotates
        /// that view Counter-Clockwise 90°.
        /// </summary>
        /// <returns>The number of generated views and skipped configurations.</returns>
        CreateBodyViewsResult CreateBodyViewsFromSelectedView();
    }
}
