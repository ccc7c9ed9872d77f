using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LORLETIA.ProjectAssistant.Presentation.CommandTabs
{
    /// <summary>
    /// Builds the assembly command group (ID 2006) and its "LORLETIA Assembly" tab; Build must be
    /// called once the command manager is available.
    /// </summary>
    public class AssemblyCommandTabBuilder
    {
        private bool ignorePrevious = false;
        private readonly SldWorks.ICommandManager _cmdMgr;
        public AssemblyCommandTabBuilder(SldWorks.ICommandManager cmdMgr)
        {
            _cmdMgr = cmdMgr;
        }

        public SldWorks.ICommandGroup Build()
        {
            // Decided before CreateCommandGroup2 because the flag is passed into it; true makes
            // SOLIDWORKS drop the cached layout when the registered button IDs no longer match the
            // known set.
            ignorePrevious = CommandGroupRegistryHelper.ShouldIgnorePrevious(
                _cmdMgr,
                2006,
                AssemblyCommandButtonDefinition._Assembly_cmdGroup_KnownButtonIDs);

            // Create the command group.
            int cmdGroupErr = 0;
            // The group ID 2006 and the user ID string must stay stable, since SOLIDWORKS keys the
            // registry data checked above on the group ID.
            SldWorks.ICommandGroup cmdGroup = _cmdMgr.CreateCommandGroup2(
                2006, //int mainCmdGroupID,
                "LORLETIA Assembly", //string userIDString,
                AssemblyCommandButtonDefinition._Assembly_cmdGroup_Hint, //string commandGroupHint,
                "LORLETIA Assembly", //string toolTip,
                -1, //int mainIconList, // -1 to create a dummy, empty icon
                ignorePrevious, //bool ignorePreviousVersion,
                ref cmdGroupErr
                );

            // Add commands to the group
            int cmdIndex0 = cmdGroup.AddCommandItem2(
                AssemblyCommandButtonDefinition._Assembly_Button_MoveComponentToOrigin_Name,// string userText, 
                -1, // int position,
                AssemblyCommandButtonDefinition._Assembly_Button_MoveComponentToOrigin_Hint, // string hint,
                AssemblyCommandButtonDefinition._Assembly_Button_MoveComponentToOrigin_Name, // string toolTip,
                0, // int imageListIndex,
                "OnMoveComponentToOrigin", // string callbackFunction,
                "", //string enableMethod = "",                
                2204, //int userID,
                 (int)(SwConst.swCommandItemType_e.swMenuItem | SwConst.swCommandItemType_e.swToolbarItem) //int menuToolbarOption =3
            );

            // User IDs (2204 to 2209) are what the registry comparison sees; changing one here
            // without updating the known-ID list makes every start rebuild the group.
            int cmdIndex1 = cmdGroup.AddCommandItem2(
                AssemblyCommandButtonDefinition._Assembly_Button_StandardizeParts_Name,// string userText, 
                -1, // int position,
                AssemblyCommandButtonDefinition._Assembly_Button_StandardizeParts_Hint, // string hint,
                AssemblyCommandButtonDefinition._Assembly_Button_StandardizeParts_Name, // string toolTip,
                1, // int imageListIndex,
                "OnStandardizeParts", // string callbackFunction,
                "", //string enableMethod = "",                
                2205, //int userID,
                 (int)(SwConst.swCommandItemType_e.swMenuItem | SwConst.swCommandItemType_e.swToolbarItem) //int menuToolbarOption =3
            );

            // Second tool: Fix Component To Origin      
            int cmdIndex2 = cmdGroup.AddCommandItem2(
                AssemblyCommandButtonDefinition._Assembly_Button_FixComponentToOrigin_Name,
                -1,
                AssemblyCommandButtonDefinition._Assembly_Button_FixComponentToOrigin_Hint,
                AssemblyCommandButtonDefinition._Assembly_Button_FixComponentToOrigin_Name,
                2,
                "OnFixComponentToOrigin",
                "",
                2206,
                (int)(SwConst.swCommandItemType_e.swMenuItem | SwConst.swCommandItemType_e.swToolbarItem)
            );

            int cmdIndex3 = cmdGroup.AddCommandItem2(
                AssemblyCommandButtonDefinition._Assembly_Button_SaveBodies_Name,
                -1,
                AssemblyCommandButtonDefinition._Assembly_Button_SaveBodies_Hint,
                AssemblyCommandButtonDefinition._Assembly_Button_SaveBodies_Name,
                3,
                "OnSaveBodies",
                "",
                2207,
                (int)(SwConst.swCommandItemType_e.swMenuItem | SwConst.swCommandItemType_e.swToolbarItem)
            );

            // Image index 5 and user ID 2209 are out of sequence with the other items; the index
            // must point at a valid image in the icon strip.
            int cmdIndex4 = cmdGroup.AddCommandItem2(
                AssemblyCommandButtonDefinition._Assembly_Button_OpenFileLocation_Name,
                -1,
                AssemblyCommandButtonDefinition._Assembly_Button_OpenFileLocation_Hint,
                AssemblyCommandButtonDefinition._Assembly_Button_OpenFileLocation_Name,
                5, // imageListIndex for "Open File Location"
                "OnOpenFileLocation",
                "",
                2209,
                (int)(SwConst.swCommandItemType_e.swMenuItem | SwConst.swCommandItemType_e.swToolbarItem)
            );

            int cmdIndex5 = cmdGroup.AddCommandItem2(
                AssemblyCommandButtonDefinition._Assembly_Button_AddinInfo_Name,
                -1,
                AssemblyCommandButtonDefinition._Assembly_Button_AddinInfo_Hint,
                AssemblyCommandButtonDefinition._Assembly_Button_AddinInfo_Name,
                4, // imageListIndex Add-in Info
                "OnShowAddinInfo",
                "",
                2208,
                (int)(SwConst.swCommandItemType_e.swMenuItem | SwConst.swCommandItemType_e.swToolbarItem)
            );

            // Tab order differs from creation order: Fix Component To Origin (cmdIndex2) is placed
            // before Standardize Parts (cmdIndex1).
            int[] assemblyCmdIndexes = new int[]
            {
                cmdIndex0,
                cmdIndex2,
                cmdIndex1,
                cmdIndex3,
                cmdIndex4,
                cmdIndex5
            };

            // Icons are resolved next to the add-in DLL, so the Resources\Icons folder must be
            // deployed beside it.
            string basePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Icons");
            // Six sizes from 20 to 128 pixels let SOLIDWORKS pick the one that fits the current
            // display scale.
            string[] iconsList = new string[6]
            {
                Path.Combine(basePath, "icon_assembly_20.png"),
                Path.Combine(basePath, "icon_assembly_32.png"),
                Path.Combine(basePath, "icon_assembly_40.png"),
                Path.Combine(basePath, "icon_assembly_64.png"),
                Path.Combine(basePath, "icon_assembly_96.png"),
                Path.Combine(basePath, "icon_assembly_128.png")
            };

            // Setup and activate
            cmdGroup.HasToolbar = true;
            cmdGroup.HasMenu = true;
            cmdGroup.IconList = iconsList;
            cmdGroup.MainIconList = iconsList;
            // Activate must run after the items and icons are set and before command IDs are read
            // for the tab.
            cmdGroup.Activate();

            // Fill in CommandTab
            CreateAssemblyCommandTab(cmdGroup, assemblyCmdIndexes);

            return cmdGroup;
        }

        /// <summary>
        /// Recreates the assembly tab from scratch so a restart never leaves duplicate tabs with
        /// the same name.
        /// </summary>
        public void CreateAssemblyCommandTab(SldWorks.ICommandGroup cmdGroup, int[] cmdIndexes)
        {
            SldWorks.ICommandTab cmdTab = default(SldWorks.ICommandTab);

            int docType = (int)SwConst.swDocumentTypes_e.swDocASSEMBLY;

            string tabName = "LORLETIA Assembly";

            // Clears any earlier tab with this name first; otherwise AddCommandTab could add a
            // second copy.
            CommandGroupRegistryHelper.RemoveAllCommandTabs(_cmdMgr, docType, tabName);

            cmdTab = _cmdMgr.AddCommandTab(docType, tabName);
            // If the tab cannot be created the group still exists and is reachable through the
            // menu.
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
                // Tab boxes take command IDs, not the indexes returned by AddCommandItem2, so each
                // index is mapped here.
                cmdIDs[i] = cmdGroup.get_CommandID(cmdIndexes[i]);
                TextDisplayStyles[i] = (int)SwConst.swCommandTabButtonTextDisplayStyle_e.swCommandTabButton_TextHorizontal;
            }

            // Add commands

            cmdBox.AddCommands(cmdIDs, TextDisplayStyles);
        }

    }


    /// <summary>
    /// Shared helpers for command group registry checks and command tab cleanup across document
    /// types.
    /// </summary>
    public static class CommandGroupRegistryHelper
    {
        private const string AddinTabNamePrefix = "LORLETIA"; // Add-in tab names start with this prefix

        /// <summary>
        /// Returns true only when the registry holds data for the group and its button set differs
        /// from knownButtonIDs; no registry data returns false.
        /// </summary>
        public static bool ShouldIgnorePrevious(
            SldWorks.ICommandManager cmdMgr,
            int cmdGroupID,
            int[] knownButtonIDs)
        {
            bool ignorePrevious = false;
            object registryIDs;

            // Check version info in registry
            var getDataResult = cmdMgr.GetGroupDataFromRegistry(cmdGroupID, out registryIDs);

            // GetGroupDataFromRegistry returns false when nothing is stored, for example on first
            // load, so there is nothing stale to discard.
            if (getDataResult)
            {
                if (HasButtonSetChanged(knownButtonIDs, registryIDs))
                    ignorePrevious = true;
            }

            return ignorePrevious;
        }

        /// <summary>
        /// Compares as sets: the same IDs in a different order count as unchanged, and with equal
        /// lengths a duplicate in the registry still matches as long as every entry is known.
        /// </summary>
        private static bool HasButtonSetChanged(int[] knownButtonIDs, object registeredButtonIDs)
        {
            // Treat anything that is not a matching int[] as "registry is stale".
            int[] currentRegistered = registeredButtonIDs as int[];

            if (currentRegistered == null)
                return true; // Nothing registered or unknown format -> (re)create

            if (currentRegistered.Length != knownButtonIDs.Length)
                return true; // Button count changed -> (re)create

            var knownSet = new HashSet<int>(knownButtonIDs);
            for (int i = 0; i < currentRegistered.Length; i++)
            {
                if (!knownSet.Contains(currentRegistered[i]))
                    return true; // Different IDs -> (re)create
            }

            return false; // Existing registration matches -> reuse it
        }

        // Removes every tab with the given name for the document type (at most 10 attempts).
        public static void RemoveAllCommandTabs(SldWorks.ICommandManager cmdMgr, int docType, string tabName)
        {
            // The cap of 10 stops the loop if RemoveCommandTab reports success but the same tab
            // keeps being returned.
            for (int i = 0; i < 10; i++)
            {
                var existing = cmdMgr.GetCommandTab(docType, tabName);
                if (existing == null) return;
                if (!cmdMgr.RemoveCommandTab(existing)) return;
            }
        }

        // Removes tabs that carry this add-in's prefix but are not in the list of valid tab names.
        public static void RemoveOrphanAddinTabs(
            SldWorks.ICommandManager cmdMgr,
            int docType,
            string[] validTabNames)
        {
            object tabsRaw = cmdMgr.CommandTabs(docType);
            if (tabsRaw == null) return;

            // CommandTabs returns a COM variant, which arrives here as an object array.
            object[] tabs = (object[])tabsRaw;
            var orphans = new List<SldWorks.CommandTab>();
            for (int i = 0; i < tabs.Length; i++)
            {
                var tab = tabs[i] as SldWorks.CommandTab;
                if (tab == null) continue;

                if (IsOrphanAddinTab(tab.Name, validTabNames))
                    orphans.Add(tab);
            }

            // Removal runs after the scan so the tab list is not changed while it is being read.
            for (int i = 0; i < orphans.Count; i++)
                cmdMgr.RemoveCommandTab(orphans[i]);
        }

        /// <summary>
        /// A tab is an orphan only if its name starts with "LORLETIA" (any case) and matches no
        /// valid name; blank names are never removed.
        /// </summary>
        private static bool IsOrphanAddinTab(string tabName, string[] validTabNames)
        {
            if (string.IsNullOrWhiteSpace(tabName)) return false;
            if (!tabName.StartsWith(AddinTabNamePrefix, StringComparison.OrdinalIgnoreCase))
                return false;

            for (int i = 0; i < validTabNames.Length; i++)
            {
                if (string.Equals(tabName, validTabNames[i], StringComparison.OrdinalIgnoreCase))
                    return false;
            }

            return true;
        }
    }
}
