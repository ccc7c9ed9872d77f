/*
 * Registers utilities command group 3001 with a single converter button and places it on a tab for
 * the no-document state. Unlike the part and drawing builders, its group hint, button text and
 * tooltips are literal strings here rather than coming from a definition class. The build sequence
 * is otherwise the same: registry check, group creation, icon setup, activation, then tab rebuild.
 */
using System;
using System.IO;
using System.Reflection;

namespace LORLETIA.ProjectAssistant.Presentation.CommandTabs.Utilities
{
    public class UtilitiesCommandTabBuilder
    {
        private bool ignorePrevious = false;
        private readonly SldWorks.ICommandManager _cmdMgr;
        public UtilitiesCommandTabBuilder(SldWorks.ICommandManager cmdMgr)
        {
            _cmdMgr = cmdMgr;
        }

        public SldWorks.ICommandGroup Build()
        {
            // Uses group ID 3001 with the utilities known-ID list. CreateCommandGroup2 below must
            // receive the same ID so the check matches the group being created.
            ignorePrevious = CommandGroupRegistryHelper.ShouldIgnorePrevious(
                _cmdMgr,
                3001,
                UtilitiesCommandButtonDefinition._Utilities_cmdGroup_KnownButtonIDs);

            // Create the command group.
            int cmdGroupErr = 0;
            SldWorks.ICommandGroup cmdGroup = _cmdMgr.CreateCommandGroup2(
                3001, //int mainCmdGroupID,
                "LORLETIA Utilities", //string userIDString,
                "Utility tools for CAD workflows.", //string commandGroupHint,
                "LORLETIA Utilities", //string toolTip,
                -1, //int mainIconList, // -1 to create a dummy, empty icon
                ignorePrevious, //bool ignorePreviousVersion,
                ref cmdGroupErr
                );

            // Add commands to the group
            int[] utilitiesCmdIndexes = new int[1];

            // DWG ↔ DXF Converter (Button Index 0)
            utilitiesCmdIndexes[0] = cmdGroup.AddCommandItem2(
                "DWG↔DXF Converter",
                -1,
                "Convert between DWG and DXF formats.",
                "DWG↔DXF Converter",
                0,
                "OnOpenConverter", //callback
                "", //showMethod
                3101, //cmdID
                (int)(SwConst.swCommandItemType_e.swMenuItem | SwConst.swCommandItemType_e.swToolbarItem)
            );

            string basePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Icons");
            // These are the same six unprefixed file names the part group uses, so both groups
            // show one set of icon images.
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
            // Activation comes before the tab is filled, because the tab reads command IDs back
            // from the group.
            cmdGroup.Activate();

            // Fill in CommandTab
            CreateUtilitiesCommandTab(cmdGroup, utilitiesCmdIndexes);

            return cmdGroup;
        }

        public void CreateUtilitiesCommandTab(SldWorks.ICommandGroup cmdGroup, int[] cmdIndexes)
        {
            SldWorks.ICommandTab cmdTab = default(SldWorks.ICommandTab);

            // swDocNONE places the tab in the host's no-document state, so the converter is
            // reachable without an open file.
            int docType = (int)SwConst.swDocumentTypes_e.swDocNONE;

            string tabName = "LORLETIA Utilities";

            // Clears up to ten same-named tabs before adding a new one, so reloading does not
            // stack duplicate utilities tabs.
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
                // With one button both arrays have length one; the single item index is mapped to
                // the host command ID the tab box requires.
                cmdIDs[i] = cmdGroup.get_CommandID(cmdIndexes[i]);
                TextDisplayStyles[i] = (int)SwConst.swCommandTabButtonTextDisplayStyle_e.swCommandTabButton_TextHorizontal;
            }

            // Add commands

            cmdBox.AddCommands(cmdIDs, TextDisplayStyles);
        }

    }
}
