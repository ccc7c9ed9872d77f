/*
 * Holds the command group and button definitions for the assembly tab: for each button a fixed
 * integer ID, a callback name, and a localized name and hint, plus an array listing the button
 * IDs. IDs and the group name are compile-time constants. Every Name and Hint is a property that
 * calls Strings.Get on each read, so it returns text for whatever language Strings holds at that
 * moment; SwAddin.ConnectToSW sets that language before creating handlers and tabs. Callback names
 * come from nameof on SwAddin methods, so each becomes the bare method name, such as OnSaveBodies,
 * and stops compiling if that method is renamed.
 */
using LORLETIA.ProjectAssistant.Localization;

namespace LORLETIA.ProjectAssistant.Presentation
{
    /// <summary>
    /// Define the CommandGroup and Button Ids and Titles for all of the command buttons on the Assembly Command Group.
    ///
    /// Each button entry defines a static string for the Name, another for the Hint, an int32 for the ID, and a string for the callback name.
    /// Extra buttons/entries can be added to the bottom of this list, just update the _Assembly_cmdGroup_KnownButtonIDs value.
    /// </summary>
    public static class AssemblyCommandButtonDefinition
    {

        /// <summary>
        /// Group ID 2006; SwAddin keeps its own copy of this value in Assembly_cmdGroup_ID and
        /// passes that copy, not this constant, when removing the group.
        /// </summary>
        public const int _Assembly_cmdGroup_ID = 2006;
        public const string _Assembly_cmdGroup_Name = "LORLETIA Assembly";
        /// <summary>
        /// Shares the Tab.Hint key with the part and drawing groups, so all three groups read the
        /// same hint text.
        /// </summary>
        public static string _Assembly_cmdGroup_Hint => Strings.Get("Tab.Hint");

        public const int _Assembly_Button_MoveComponentToOrigin_ID = 2204;
        public const string _Assembly_Button_MoveComponentToOrigin_Callback = nameof(LORLETIA.ProjectAssistant.SwAddin.OnMoveComponentToOrigin);
        public static string _Assembly_Button_MoveComponentToOrigin_Name => Strings.Get("Button.MoveToOrigin");
        public static string _Assembly_Button_MoveComponentToOrigin_Hint => Strings.Get("Button.MoveToOrigin.Hint");

        public const int _Assembly_Button_StandardizeParts_ID = 2205;
        public const string _Assembly_Button_StandardizeParts_Callback = nameof(LORLETIA.ProjectAssistant.SwAddin.OnStandardizeParts);
        public static string _Assembly_Button_StandardizeParts_Name => Strings.Get("Button.StandardizeParts");
        public static string _Assembly_Button_StandardizeParts_Hint => Strings.Get("Button.StandardizeParts.Hint");

        public const int _Assembly_Button_FixComponentToOrigin_ID = 2206;
        public const string _Assembly_Button_FixComponentToOrigin_Callback = nameof(LORLETIA.ProjectAssistant.SwAddin.OnFixComponentToOrigin);
        public static string _Assembly_Button_FixComponentToOrigin_Name => Strings.Get("Button.FixToOrigin");
        public static string _Assembly_Button_FixComponentToOrigin_Hint => Strings.Get("Button.FixToOrigin.Hint");

        public const int _Assembly_Button_SaveBodies_ID = 2207;
        public const string _Assembly_Button_SaveBodies_Callback = nameof(LORLETIA.ProjectAssistant.SwAddin.OnSaveBodies);
        public static string _Assembly_Button_SaveBodies_Name => Strings.Get("Button.SaveBodies");
        public static string _Assembly_Button_SaveBodies_Hint => Strings.Get("Button.SaveBodies.Hint");

        /// <summary>
        /// Routes to SwAddin.OnOpenFileLocation, which forwards to the part command handler even
        /// for this assembly button.
        /// </summary>
        public const int _Assembly_Button_OpenFileLocation_ID = 2209;
        public const string _Assembly_Button_OpenFileLocation_Callback = nameof(LORLETIA.ProjectAssistant.SwAddin.OnOpenFileLocation);
        public static string _Assembly_Button_OpenFileLocation_Name => Strings.Get("Button.OpenFileLocation");
        public static string _Assembly_Button_OpenFileLocation_Hint => Strings.Get("Button.OpenFileLocation.Hint");

        public const int _Assembly_Button_AddinInfo_ID = 2208;
        public const string _Assembly_Button_AddinInfo_Callback = nameof(LORLETIA.ProjectAssistant.SwAddin.OnShowAddinInfo);
        public static string _Assembly_Button_AddinInfo_Name => Strings.Get("Button.AddinInfo");
        public static string _Assembly_Button_AddinInfo_Hint => Strings.Get("Button.AddinInfo.Hint");
        /// <summary>
        /// Lists all six button IDs, but the order differs from declaration order: AddinInfo (2208)
        /// comes ahead of OpenFileLocation (2209).
        /// </summary>
        public static readonly int[] _Assembly_cmdGroup_KnownButtonIDs = new int[] {
            _Assembly_Button_MoveComponentToOrigin_ID,
            _Assembly_Button_StandardizeParts_ID,
            _Assembly_Button_FixComponentToOrigin_ID,
            _Assembly_Button_SaveBodies_ID,
            _Assembly_Button_AddinInfo_ID,
            _Assembly_Button_OpenFileLocation_ID
        };
    }
}
