/*
 * Defines the part tab's command group and its eight buttons: isometric view, cut-list renaming
 * and info insertion, flat-pattern and IGES export, file location, file info, and add-in info.
 * Each entry pairs a constant integer ID with a callback name produced by nameof on a public
 * SwAddin method. It also has Name and Hint properties that call Strings.Get on each read rather
 * than caching text. SwAddin uses the group name with document type 1 both when clearing orphan
 * tabs and when removing tabs at disconnect.
 */
using LORLETIA.ProjectAssistant.Localization;

namespace LORLETIA.ProjectAssistant.Presentation
{
    /// <summary>
    /// Define the CommandGroup and Button Ids and Titles for all of the command buttons on the Part Command Group.
    ///
    /// Each button entry defines a static string for the Name, another for the Hint, an int32 for the ID, and a string for the callback name.
    /// Extra buttons/entries can be added to the bottom of this list, just update the _Part_cmdGroup_KnownButtonIDs value.
    /// </summary>
    public static class PartCommandButtonDefinition
    {

        /// <summary>
        /// Group ID 1004 lies outside the 2102–2110 range used by this group's buttons; SwAddin
        /// duplicates the value as Part_cmdGroup_ID.
        /// </summary>
        public const int _Part_cmdGroup_ID = 1004;
        public const string _Part_cmdGroup_Name = "LORLETIA Part";
        public static string _Part_cmdGroup_Hint => Strings.Get("Tab.Hint");

        public const int _Part_Button_IsometricView_ID = 2102;
        /// <summary>
        /// nameof yields just OnSetIsometricView, the name that the SwAddin callback method has to
        /// keep.
        /// </summary>
        public const string _Part_Button_IsometricView_Callback = nameof(LORLETIA.ProjectAssistant.SwAddin.OnSetIsometricView);
        public static string _Part_Button_IsometricView_Name => Strings.Get("Button.IsometricView");
        public static string _Part_Button_IsometricView_Hint => Strings.Get("Button.IsometricView.Hint");

        public const int _Part_Button_RenameCutList_ID = 2103;
        public const string _Part_Button_RenameCutList_Callback = nameof(LORLETIA.ProjectAssistant.SwAddin.OnRenameCutList);
        public static string _Part_Button_RenameCutList_Name => Strings.Get("Button.RenameCutList");
        public static string _Part_Button_RenameCutList_Hint => Strings.Get("Button.RenameCutList.Hint");

        public const int _Part_Button_InsertCutListInfo_ID = 2104;
        public const string _Part_Button_InsertCutListInfo_Callback = nameof(LORLETIA.ProjectAssistant.SwAddin.OnInsertCutListInfo);
        public static string _Part_Button_InsertCutListInfo_Name => Strings.Get("Button.InsertCutListInfo");
        public static string _Part_Button_InsertCutListInfo_Hint => Strings.Get("Button.InsertCutListInfo.Hint");

        public const int _Part_Button_ExportFlatPatterns_ID = 2105;
        public const string _Part_Button_ExportFlatPatterns_Callback = nameof(LORLETIA.ProjectAssistant.SwAddin.OnExportFlatPatterns);
        public static string _Part_Button_ExportFlatPatterns_Name => Strings.Get("Button.ExportFlatPatterns");
        public static string _Part_Button_ExportFlatPatterns_Hint => Strings.Get("Button.ExportFlatPatterns.Hint");

        public const int _Part_Button_OpenFileLocation_ID = 2106;
        /// <summary>
        /// SwAddin.OnOpenFileLocation is shared by the part, assembly and drawing groups and always
        /// calls the part command handler.
        /// </summary>
        public const string _Part_Button_OpenFileLocation_Callback = nameof(LORLETIA.ProjectAssistant.SwAddin.OnOpenFileLocation);
        public static string _Part_Button_OpenFileLocation_Name => Strings.Get("Button.OpenFileLocation");
        public static string _Part_Button_OpenFileLocation_Hint => Strings.Get("Button.OpenFileLocation.Hint");

        public const int _Part_Button_ShowFileInfo_ID = 2107;
        public const string _Part_Button_ShowFileInfo_Callback = nameof(LORLETIA.ProjectAssistant.SwAddin.OnShowFileInfo);
        public static string _Part_Button_ShowFileInfo_Name => Strings.Get("Button.FileInfo");
        public static string _Part_Button_ShowFileInfo_Hint => Strings.Get("Button.FileInfo.Hint");

        public const int _Part_Button_ExportIges_ID = 2108;
        /// <summary>
        /// OnExportToIges forwards to the part handler's method of the same name.
        /// </summary>
        public const string _Part_Button_ExportIges_Callback = nameof(LORLETIA.ProjectAssistant.SwAddin.OnExportToIges);
        public static string _Part_Button_ExportIges_Name => Strings.Get("Button.ExportIges");
        public static string _Part_Button_ExportIges_Hint => Strings.Get("Button.ExportIges.Hint");

        /// <summary>
        /// ID 2110 leaves 2109 unused, so the part button IDs are 2102 to 2108 plus 2110.
        /// </summary>
        public const int _Part_Button_AddinInfo_ID = 2110;
        public const string _Part_Button_AddinInfo_Callback = nameof(LORLETIA.ProjectAssistant.SwAddin.OnShowAddinInfo);
        public static string _Part_Button_AddinInfo_Name => Strings.Get("Button.AddinInfo");
        public static string _Part_Button_AddinInfo_Hint => Strings.Get("Button.AddinInfo.Hint");
        /// <summary>
        /// Lists all eight button IDs, but starts with RenameCutList (2103) before IsometricView
        /// (2102), so the array order differs from declaration order.
        /// </summary>
        public static readonly int[] _Part_cmdGroup_KnownButtonIDs = new int[] {
            _Part_Button_RenameCutList_ID,
            _Part_Button_IsometricView_ID,
            _Part_Button_InsertCutListInfo_ID,
            _Part_Button_ExportFlatPatterns_ID,
            _Part_Button_OpenFileLocation_ID,
            _Part_Button_ShowFileInfo_ID,
            _Part_Button_ExportIges_ID,
            _Part_Button_AddinInfo_ID
        };
    }

}
