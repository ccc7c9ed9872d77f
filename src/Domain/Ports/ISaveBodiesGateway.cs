using System.Collections.Generic;
using LORLETIA.ProjectAssistant.Domain.Models;

namespace LORLETIA.ProjectAssistant.Domain.Ports
{
    /// <summary>
    /// Defines operations for saving sheet-metal bodies and tube members to the part's drop folder.
    /// </summary>
    public interface ISaveBodiesGateway
    {
        /// <summary>
        /// Gets how many bodies the user has selected in a live 3D view right now. 0 when the active document
        /// is not a part, or nothing is selected.
        /// </summary>
        int GetSelectedComponentCount();

        /// <summary>
        /// Determines what exactly should be saved this run, based on what the user currently has selected
        /// in a live 3D view (bodies via SideBodies, or planar faces via SideFaces, which cover both
        /// composite-shell and solid-bent Mode=3 parts).
        /// </summary>
        SaveBodiesSource GetSelectedComponentSource();

        /// <summary>
        /// Saves every eligible sheet-metal body and tube member as its own .SLDPRT under the part's parent
        /// folder, then restores them all to normal (unlocked solid) display.
        /// </summary>
        /// <param name="items">Gets or sets the items to save.</param>
        SaveBodiesResult SaveBodies(IReadOnlyList<SaveBodiesPlanItem> items);

        /// <summary>
        /// Temporarily highlights the cut-list folder at the same index as the currently selected one, in the
        /// feature tree, to help identify which sub-part is currently selected in the 3D view.
        /// </summary>
        /// <param name="cutListFolderIndex">Gets or sets the zero-based cut-list folder index.</param>
        void HighlightCutListFolder(int cutListFolderIndex);

        /// <summary>
        /// Restores feature tree highlighting to the part's actual current selection, after a prior
        /// HighlightCutListFolder call.
        /// </summary>
        void RestoreComponentSelection();
    }
}
