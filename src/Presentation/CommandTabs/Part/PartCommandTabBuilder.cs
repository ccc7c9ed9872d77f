/*
 * Registers part command group 1004 with the host and mirrors its eight buttons onto a tab shown
 * for part documents. Build checks the registry for a stale button set, creates the group, adds
 * eight items, sets icons and activates it. It then passes a reordered copy of the item indexes to
 * CreatePartCommandTab, so the tab order can differ from the menu and toolbar order. The tab
 * method clears any existing tab of the same name, creates a new one and fills one box with
 * command IDs looked up from the group.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace LORLETIA.ProjectAssistant.Presentation.CommandTabs.Part
{
    /// <summary>
    /// Builds the part command group (ID 1004) and its "LORLETIA Part" tab.
    /// </summary>
    public class PartCommandTabBuilder
    {
        /// <summary>
        /// Holds the result of the registry check for group 1004; it is read only by the
        /// CreateCommandGroup2 call in Build.
        /// </summary>
        private bool ignorePrevious = false;
        private readonly SldWorks.ICommandManager _cmdMgr;
        public PartCommandTabBuilder(SldWorks.ICommandManager cmdMgr)
        {
            _cmdMgr = cmdMgr;
        }

        public SldWorks.ICommandGroup Build()
        {
            // Yields true only when registry data for group 1004 exists and is not an int array of
            // the known IDs, either because the count differs or because an ID is unknown. True
            // tells the host to drop its saved layout for this group.
            ignorePrevious = CommandGroupRegistryHelper.ShouldIgnorePrevious(
                _cmdMgr,
                1004,
                PartCommandButtonDefinition._Part_cmdGroup_KnownButtonIDs);

            // Create the command group.
            int cmdGroupErr = 0;
            // Uses the same ID 1004 as the registry check above, so the check and the created
            // group refer to the same stored data. cmdGroupErr is filled by the host and not read
            // afterwards.
            SldWorks.ICommandGroup cmdGroup = _cmdMgr.CreateCommandGroup2(
                1004, //int mainCmdGroupID,
                "LORLETIA Part", //string userIDString,
                PartCommandButtonDefinition._Part_cmdGroup_Hint, //string commandGroupHint,
                "LORLETIA Part", //string toolTip,
                -1, //int mainIconList, // -1 to create a dummy, empty icon
                ignorePrevious, //bool ignorePreviousVersion,
                ref cmdGroupErr
                );

            // Add commands to the group
            int[] partCmdIndexes = new int[8];

            // First tool: Rename Cut List
            partCmdIndexes[0] = cmdGroup.AddCommandItem2(
                PartCommandButtonDefinition._Part_Button_RenameCutList_Name,// string userText, 
                -1, // int position,
                PartCommandButtonDefinition._Part_Button_RenameCutList_Hint, // string hint,
                PartCommandButtonDefinition._Part_Button_RenameCutList_Name, // string toolTip,
                0, // int imageListIndex,
                "OnRenameCutList", // string callbackFunction,
                "", //string enableMethod = "",                
                2103, //int userID,
                 (int)(SwConst.swCommandItemType_e.swMenuItem | SwConst.swCommandItemType_e.swToolbarItem) //int menuToolbarOption =3
            );

            // Second tool: Set Isometric View
            partCmdIndexes[1] = cmdGroup.AddCommandItem2(
                PartCommandButtonDefinition._Part_Button_IsometricView_Name, // string userText, 
                -1, // int position,
                PartCommandButtonDefinition._Part_Button_IsometricView_Hint, // string hint,
                PartCommandButtonDefinition._Part_Button_IsometricView_Name, // string toolTip,
                1, // int imageListIndex,
                "OnSetIsometricView", // string callbackFunction,
                "", //string enableMethod = "",                
                2102, //int userID,
                 (int)(SwConst.swCommandItemType_e.swMenuItem | SwConst.swCommandItemType_e.swToolbarItem) //int menuToolbarOption =3
            );

            // The array slot, the image index and the user ID are set independently. Slot 2 here
            // uses image 2 and user ID 2104, and the tab order is decided later rather than by
            // these slots.
            partCmdIndexes[2] = cmdGroup.AddCommandItem2(
                PartCommandButtonDefinition._Part_Button_InsertCutListInfo_Name,
                -1,
                PartCommandButtonDefinition._Part_Button_InsertCutListInfo_Hint,
                PartCommandButtonDefinition._Part_Button_InsertCutListInfo_Name,
                2,
                "OnInsertCutListInfo",
                "",
                2104,
                (int)(SwConst.swCommandItemType_e.swMenuItem | SwConst.swCommandItemType_e.swToolbarItem)
            );

            partCmdIndexes[3] = cmdGroup.AddCommandItem2(
                PartCommandButtonDefinition._Part_Button_ExportFlatPatterns_Name,
                -1,
                PartCommandButtonDefinition._Part_Button_ExportFlatPatterns_Hint,
                PartCommandButtonDefinition._Part_Button_ExportFlatPatterns_Name,
                3,
                "OnExportFlatPatterns",
                "",
                2105,
                (int)(SwConst.swCommandItemType_e.swMenuItem | SwConst.swCommandItemType_e.swToolbarItem)
            );

            partCmdIndexes[4] = cmdGroup.AddCommandItem2(
                PartCommandButtonDefinition._Part_Button_OpenFileLocation_Name,
                -1,
                PartCommandButtonDefinition._Part_Button_OpenFileLocation_Hint,
                PartCommandButtonDefinition._Part_Button_OpenFileLocation_Name,
                4, // imageListIndex for "Open File Location"
                "OnOpenFileLocation",
                "",
                2106,
                (int)(SwConst.swCommandItemType_e.swMenuItem | SwConst.swCommandItemType_e.swToolbarItem)
            );

            partCmdIndexes[5] = cmdGroup.AddCommandItem2(
                PartCommandButtonDefinition._Part_Button_ShowFileInfo_Name,
                -1,
                PartCommandButtonDefinition._Part_Button_ShowFileInfo_Hint,
                PartCommandButtonDefinition._Part_Button_ShowFileInfo_Name,
                5,
                "OnShowFileInfo",
                "",
                2107,
                (int)(SwConst.swCommandItemType_e.swMenuItem | SwConst.swCommandItemType_e.swToolbarItem)
            );

            partCmdIndexes[6] = cmdGroup.AddCommandItem2(
                PartCommandButtonDefinition._Part_Button_ExportIges_Name,
                -1,
                PartCommandButtonDefinition._Part_Button_ExportIges_Hint,
                PartCommandButtonDefinition._Part_Button_ExportIges_Name,
                6,
                "OnExportToIges",
                "",
                2108,
                (int)(SwConst.swCommandItemType_e.swMenuItem | SwConst.swCommandItemType_e.swToolbarItem)
            );

            // Add-in info takes slot 7, the last one, and stays last in both the group and the tab
            // order.
            partCmdIndexes[7] = cmdGroup.AddCommandItem2(
                PartCommandButtonDefinition._Part_Button_AddinInfo_Name,
                -1,
                PartCommandButtonDefinition._Part_Button_AddinInfo_Hint,
                PartCommandButtonDefinition._Part_Button_AddinInfo_Name,
                5, // imageListIndex
                "OnShowAddinInfo",
                "",
                2110,
                (int)(SwConst.swCommandItemType_e.swMenuItem | SwConst.swCommandItemType_e.swToolbarItem)
            );

            // Icon files come from Resources\Icons next to the add-in's DLL; the utilities builder
            // uses the same unprefixed file names.
            string basePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Icons");
            string[] iconsList = new string[6]
            {
                Path.Combine(basePath, "icon_20.png"),
                Path.Combine(basePath, "icon_32.png"),
                Path.Combine(basePath, "icon_40.png"),
                Path.Combine(basePath, "icon_64.png"),
                Path.Combine(basePath, "icon_96.png"),
                Path.Combine(basePath, "icon_128.png")
            };

            // Setup and activate
            cmdGroup.HasToolbar = true;
            cmdGroup.HasMenu = true;
            cmdGroup.IconList = iconsList;
            cmdGroup.MainIconList = iconsList;
            // The group is activated before the tab is built; the tab only needs command IDs read
            // back from the group.
            cmdGroup.Activate();

            // Maps each tab position to an item slot. Positions 0 to 4 and 7 map straight through,
            // while 5 and 6 swap. With slot 5 holding file info and slot 6 holding IGES, the tab
            // shows IGES at position 5 and file info at 6, while the menu and toolbar keep
            // creation order.
            int[] partTabCmdIndexes = new int[8];
            partTabCmdIndexes[0] = partCmdIndexes[0];
            partTabCmdIndexes[1] = partCmdIndexes[1];
            partTabCmdIndexes[2] = partCmdIndexes[2];
            partTabCmdIndexes[3] = partCmdIndexes[3];
            partTabCmdIndexes[4] = partCmdIndexes[4];
            partTabCmdIndexes[5] = partCmdIndexes[6]; // Export to IGES before File Info in the CommandTab
            partTabCmdIndexes[6] = partCmdIndexes[5];
            partTabCmdIndexes[7] = partCmdIndexes[7]; // Add-in Info at the end

            // Fill in CommandTab
            CreatePartCommandTab(cmdGroup, partTabCmdIndexes);

            return cmdGroup;
        }

        /// <summary>
        /// Rebuilds the "LORLETIA Part" tab on each build. If AddCommandTab returns null the tab is
        /// skipped, while the already activated group stays in place.
        /// </summary>
        public void CreatePartCommandTab(SldWorks.ICommandGroup cmdGroup, int[] cmdIndexes)
        {
            SldWorks.ICommandTab cmdTab = default(SldWorks.ICommandTab);

            int docType = (int)SwConst.swDocumentTypes_e.swDocPART;

            string tabName = "LORLETIA Part";

            // Clears up to ten same-named part tabs, stopping early when none remain or a removal
            // fails, so a reload does not leave duplicates.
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
                // get_CommandID turns each item index returned by AddCommandItem2 into the host
                // command ID; cmdIDs and TextDisplayStyles stay parallel with cmdIndexes.
                cmdIDs[i] = cmdGroup.get_CommandID(cmdIndexes[i]);
                TextDisplayStyles[i] = (int)SwConst.swCommandTabButtonTextDisplayStyle_e.swCommandTabButton_TextHorizontal;
            }

            // Add commands

            cmdBox.AddCommands(cmdIDs, TextDisplayStyles);
        }

    }
}
