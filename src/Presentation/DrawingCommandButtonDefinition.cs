/*
 * Defines the drawing tab's command group and its seven buttons: PDF, DWG and DXF export,
 * flat-pattern and body views, opening the file location, and add-in info. Each button pairs a
 * constant integer ID with a callback name built by nameof on a SwAddin method, and with Name and
 * Hint properties that call Strings.Get on every read. Because nothing is cached, the text follows
 * the language set in Strings at the time of reading. SwAddin uses the group name with document
 * type 3 both when clearing orphan tabs and when removing tabs at disconnect.
 */
using LORLETIA.ProjectAssistant.Localization;

namespace LORLETIA.ProjectAssistant.Presentation
{
    /// <summary>
    /// Define the CommandGroup and Button Ids and Titles for all of the command buttons on the Drawing Command Group.
    ///
    /// Each button entry defines a static string for the Name, another for the Hint, an int32 for the ID, and a string for the callback name.
    /// Extra buttons/entries can be added to the bottom of this list, just update the _Drawing_cmdGroup_KnownButtonIDs value.
    /// </summary>
    public static class DrawingCommandButtonDefinition
    {
        /// <summary>
        /// Group ID 3006, mirrored by the private Drawing_cmdGroup_ID field in SwAddin that
        /// CommandTabRemover passes to RemoveCommandGroup.
        /// </summary>
        public const int _Drawing_cmdGroup_ID = 3006;
        public const string _Drawing_cmdGroup_Name = "LORLETIA Drawing";
        public static string _Drawing_cmdGroup_Hint => Strings.Get("Tab.Hint");

        public const int _Drawing_Button_ExportPdf_ID = 3204;
        /// <summary>
        /// The callback is OnExportDrawingToPdf, which SwAddin forwards to the drawing handler's
        /// OnExportToPdf; the Dwg and Dxf entries follow the same pattern of dropping the Drawing
        /// infix.
        /// </summary>
        public const string _Drawing_Button_ExportPdf_Callback = nameof(LORLETIA.ProjectAssistant.SwAddin.OnExportDrawingToPdf);
        public static string _Drawing_Button_ExportPdf_Name => Strings.Get("Button.ExportPdf");
        public static string _Drawing_Button_ExportPdf_Hint => Strings.Get("Button.ExportPdf.Hint");

        public const int _Drawing_Button_ExportDwg_ID = 3205;
        public const string _Drawing_Button_ExportDwg_Callback = nameof(LORLETIA.ProjectAssistant.SwAddin.OnExportDrawingToDwg);
        public static string _Drawing_Button_ExportDwg_Name => Strings.Get("Button.ExportDwg");
        public static string _Drawing_Button_ExportDwg_Hint => Strings.Get("Button.ExportDwg.Hint");

        public const int _Drawing_Button_ExportDxf_ID = 3206;
        public const string _Drawing_Button_ExportDxf_Callback = nameof(LORLETIA.ProjectAssistant.SwAddin.OnExportDrawingToDxf);
        public static string _Drawing_Button_ExportDxf_Name => Strings.Get("Button.ExportDxf");
        public static string _Drawing_Button_ExportDxf_Hint => Strings.Get("Button.ExportDxf.Hint");

        public const int _Drawing_Button_CreateFlatPatternViews_ID = 3207;
        public const string _Drawing_Button_CreateFlatPatternViews_Callback = nameof(LORLETIA.ProjectAssistant.SwAddin.OnCreateFlatPatternViews);
        public static string _Drawing_Button_CreateFlatPatternViews_Name => Strings.Get("Button.FlatPatternViews");
        public static string _Drawing_Button_CreateFlatPatternViews_Hint => Strings.Get("Button.FlatPatternViews.Hint");

        public const int _Drawing_Button_BodyViews_ID = 3209;
        public const string _Drawing_Button_BodyViews_Callback = nameof(LORLETIA.ProjectAssistant.SwAddin.OnCreateBodyViews);
        public static string _Drawing_Button_BodyViews_Name => Strings.Get("Button.BodyViews");
        public static string _Drawing_Button_BodyViews_Hint => Strings.Get("Button.BodyViews.Hint");

        public const int _Drawing_Button_OpenFileLocation_ID = 3210;
        /// <summary>
        /// Shares the OnOpenFileLocation callback with the part and assembly groups; SwAddin sends
        /// it to the part command handler.
        /// </summary>
        public const string _Drawing_Button_OpenFileLocation_Callback = nameof(LORLETIA.ProjectAssistant.SwAddin.OnOpenFileLocation);
        public static string _Drawing_Button_OpenFileLocation_Name => Strings.Get("Button.OpenFileLocation");
        public static string _Drawing_Button_OpenFileLocation_Hint => Strings.Get("Button.OpenFileLocation.Hint");


        /// <summary>
        /// ID 3208 sits between the flat-pattern (3207) and body-view (3209) IDs, even though this
        /// entry is declared last.
        /// </summary>
        public const int _Drawing_Button_AddinInfo_ID = 3208;
        public const string _Drawing_Button_AddinInfo_Callback = nameof(LORLETIA.ProjectAssistant.SwAddin.OnShowAddinInfo);
        public static string _Drawing_Button_AddinInfo_Name => Strings.Get("Button.AddinInfo");
        public static string _Drawing_Button_AddinInfo_Hint => Strings.Get("Button.AddinInfo.Hint");
        /// <summary>
        /// Holds all seven button IDs in declaration order; together they cover 3204 through 3210
        /// with no gaps or repeats.
        /// </summary>
        public static readonly int[] _Drawing_cmdGroup_KnownButtonIDs = new int[] {
            _Drawing_Button_ExportPdf_ID,
            _Drawing_Button_ExportDwg_ID,
            _Drawing_Button_ExportDxf_ID,
            _Drawing_Button_CreateFlatPatternViews_ID,
            _Drawing_Button_BodyViews_ID,
            _Drawing_Button_OpenFileLocation_ID,
            _Drawing_Button_AddinInfo_ID
        };
    }
}
