/*
 * Registers the drawing command group with the host's command manager and mirrors its buttons onto
 * a tab shown for drawing documents. Build first asks the registry helper whether the stored
 * button set for group 3006 differs from the known IDs, which decides whether the host discards
 * its saved layout. It then adds seven command items, sets icons, activates the group and passes
 * the item indexes, in creation order, to CreateDrawingCommandTab. The tab is filled after
 * activation, using command IDs read back from the group.
 */
using System.IO;
using System.Reflection;

namespace LORLETIA.ProjectAssistant.Presentation.CommandTabs
{
    /// <summary>
    /// Builds the drawing command group (ID 3006) and its "LORLETIA Drawing" tab.
    /// </summary>
    public class DrawingCommandTabBuilder
    {
        /// <summary>
        /// Holds the result of the registry check for this group; it is true only when a registry
        /// entry exists and its button IDs differ from the known set.
        /// </summary>
        private bool ignorePrevious = false;
        private readonly SldWorks.ICommandManager _cmdMgr;
        public DrawingCommandTabBuilder(SldWorks.ICommandManager cmdMgr)
        {
            _cmdMgr = cmdMgr;
        }

        public SldWorks.ICommandGroup Build()
        {
            // Returns true only when the registry holds data for group 3006 and that data is not
            // an int array with exactly the known IDs (same count, every stored ID known).
            // Otherwise the host may reuse its saved layout.
            ignorePrevious = CommandGroupRegistryHelper.ShouldIgnorePrevious(
                _cmdMgr,
                3006,
                DrawingCommandButtonDefinition._Drawing_cmdGroup_KnownButtonIDs);

            // Create the command group.
            int cmdGroupErr = 0;
            // This call must use the same group ID 3006 that was passed to the registry check, or
            // the check would consult a different group's stored data. cmdGroupErr is filled by
            // the host and not read afterwards.
            SldWorks.ICommandGroup cmdGroup = _cmdMgr.CreateCommandGroup2(
                3006, //int mainCmdGroupID,
                "LORLETIA Drawing", //string userIDString,
                DrawingCommandButtonDefinition._Drawing_cmdGroup_Hint, //string commandGroupHint,
                "LORLETIA Drawing", //string toolTip,
                -1, //int mainIconList, // -1 to create a dummy, empty icon
                ignorePrevious, //bool ignorePreviousVersion,
                ref cmdGroupErr
                );

            // Add commands to the group
            int[] drawingCmdIndexes = new int[7];

            // Each item gets a user ID (3204 here) and a callback name. The returned value is the
            // item's index within the group, not its command ID; CreateDrawingCommandTab resolves
            // the command ID later.
            drawingCmdIndexes[0] = cmdGroup.AddCommandItem2(
                DrawingCommandButtonDefinition._Drawing_Button_ExportPdf_Name,
                -1,
                DrawingCommandButtonDefinition._Drawing_Button_ExportPdf_Hint,
                DrawingCommandButtonDefinition._Drawing_Button_ExportPdf_Name,
                0,
                "OnExportDrawingToPdf",
                "",
                3204,
                (int)(SwConst.swCommandItemType_e.swMenuItem | SwConst.swCommandItemType_e.swToolbarItem)
            );

            drawingCmdIndexes[1] = cmdGroup.AddCommandItem2(
                DrawingCommandButtonDefinition._Drawing_Button_ExportDwg_Name,
                -1,
                DrawingCommandButtonDefinition._Drawing_Button_ExportDwg_Hint,
                DrawingCommandButtonDefinition._Drawing_Button_ExportDwg_Name,
                1,
                "OnExportDrawingToDwg",
                "",
                3205,
                (int)(SwConst.swCommandItemType_e.swMenuItem | SwConst.swCommandItemType_e.swToolbarItem)
            );

            drawingCmdIndexes[2] = cmdGroup.AddCommandItem2(
                DrawingCommandButtonDefinition._Drawing_Button_ExportDxf_Name,
                -1,
                DrawingCommandButtonDefinition._Drawing_Button_ExportDxf_Hint,
                DrawingCommandButtonDefinition._Drawing_Button_ExportDxf_Name,
                2,
                "OnExportDrawingToDxf",
                "",
                3206,
                (int)(SwConst.swCommandItemType_e.swMenuItem | SwConst.swCommandItemType_e.swToolbarItem)
            );

            drawingCmdIndexes[3] = cmdGroup.AddCommandItem2(
                DrawingCommandButtonDefinition._Drawing_Button_CreateFlatPatternViews_Name,
                -1,
                DrawingCommandButtonDefinition._Drawing_Button_CreateFlatPatternViews_Hint,
                DrawingCommandButtonDefinition._Drawing_Button_CreateFlatPatternViews_Name,
                3,
                "OnCreateFlatPatternViews",
                "",
                3207,
                (int)(SwConst.swCommandItemType_e.swMenuItem | SwConst.swCommandItemType_e.swToolbarItem)
            );

            drawingCmdIndexes[4] = cmdGroup.AddCommandItem2(
                DrawingCommandButtonDefinition._Drawing_Button_BodyViews_Name,
                -1,
                DrawingCommandButtonDefinition._Drawing_Button_BodyViews_Hint,
                DrawingCommandButtonDefinition._Drawing_Button_BodyViews_Name,
                5,
                "OnCreateBodyViews",
                "",
                3209,
                (int)(SwConst.swCommandItemType_e.swMenuItem | SwConst.swCommandItemType_e.swToolbarItem)
            );

            drawingCmdIndexes[5] = cmdGroup.AddCommandItem2(
                DrawingCommandButtonDefinition._Drawing_Button_OpenFileLocation_Name,
                -1,
                DrawingCommandButtonDefinition._Drawing_Button_OpenFileLocation_Hint,
                DrawingCommandButtonDefinition._Drawing_Button_OpenFileLocation_Name,
                6,
                "OnOpenFileLocation",
                "",
                3210,
                (int)(SwConst.swCommandItemType_e.swMenuItem | SwConst.swCommandItemType_e.swToolbarItem)
            );


            // Writing to the last slot keeps add-in info at the end of the tab. To add a button,
            // grow the array and insert its call before this one.
            drawingCmdIndexes[drawingCmdIndexes.Length - 1] = cmdGroup.AddCommandItem2(
                DrawingCommandButtonDefinition._Drawing_Button_AddinInfo_Name,
                -1,
                DrawingCommandButtonDefinition._Drawing_Button_AddinInfo_Hint,
                DrawingCommandButtonDefinition._Drawing_Button_AddinInfo_Name,
                4, // imageListIndex for Add-in Info
                "OnShowAddinInfo",
                "",
                3208,
                (int)(SwConst.swCommandItemType_e.swMenuItem | SwConst.swCommandItemType_e.swToolbarItem)
            );

            // Icon paths are resolved relative to the add-in's own DLL folder, so the
            // Resources\Icons directory has to sit beside it.
            string basePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Icons");
            // Six files, one per size from 20 to 128 pixels, are assigned to both the item icon
            // list and the main icon list.
            string[] iconsList = new string[6]
            {
                Path.Combine(basePath, "icon_drawing_20.png"),
                Path.Combine(basePath, "icon_drawing_32.png"),
                Path.Combine(basePath, "icon_drawing_40.png"),
                Path.Combine(basePath, "icon_drawing_64.png"),
                Path.Combine(basePath, "icon_drawing_96.png"),
                Path.Combine(basePath, "icon_drawing_128.png")
            };

            // Setup and activate
            cmdGroup.HasToolbar = true;
            cmdGroup.HasMenu = true;
            cmdGroup.IconList = iconsList;
            cmdGroup.MainIconList = iconsList;
            cmdGroup.Activate();

            // Fill in CommandTab
            CreateDrawingCommandTab(cmdGroup, drawingCmdIndexes);

            return cmdGroup;
        }

        /// <summary>
        /// Rebuilds the "LORLETIA Drawing" tab from scratch. Existing tabs with that name are
        /// removed first so repeated loads do not stack duplicates, and if the host refuses to
        /// create the tab the method simply returns. All commands go into one box, in cmdIndexes
        /// order, each with horizontal text.
        /// </summary>
        public void CreateDrawingCommandTab(SldWorks.ICommandGroup cmdGroup, int[] cmdIndexes)
        {
            SldWorks.ICommandTab cmdTab = default(SldWorks.ICommandTab);

            int docType = (int)SwConst.swDocumentTypes_e.swDocDRAWING;

            string tabName = "LORLETIA Drawing";

            // Removal stops at the first lookup that finds nothing or the first failed removal,
            // and in any case after at most ten passes.
            CommandGroupRegistryHelper.RemoveAllCommandTabs(_cmdMgr, docType, tabName);

            cmdTab = _cmdMgr.AddCommandTab(docType, tabName);
            if (cmdTab == null)
                return;

            SldWorks.ICommandTabBox cmdBox = cmdTab.AddCommandTabBox();

            // Sub cmd IDs
            int[] cmdIDs = new int[cmdIndexes.Length];
            // Text displayed in the tab
            int[] TextDisplayStyles = new int[cmdIndexes.Length];

            // Get Sub Cmd Ids
            for (int i = 0; i < cmdIndexes.Length; i++)
            {
                // Converts each group-local item index to the host command ID the tab box needs;
                // both arrays stay parallel with cmdIndexes.
                cmdIDs[i] = cmdGroup.get_CommandID(cmdIndexes[i]);
                TextDisplayStyles[i] = (int)SwConst.swCommandTabButtonTextDisplayStyle_e.swCommandTabButton_TextHorizontal;
            }

            // Add commands

            cmdBox.AddCommands(cmdIDs, TextDisplayStyles);
        }

    }
}
