/*
 * Defines the utilities group with a single converter button. Its name and hint are fixed literal
 * constants rather than Strings.Get calls, so this text stays the same whatever language is set.
 */
namespace LORLETIA.ProjectAssistant.Presentation
{
    public static class UtilitiesCommandButtonDefinition
    {
        public const int    _Utilities_cmdGroup_ID       = 3001;
        public const string _Utilities_cmdGroup_Name     = "LORLETIA Utilities";
        public const string _Utilities_cmdGroup_Hint     = "Utility tools for CAD workflows.";

        public const int    _Utilities_Button_Converter_ID       = 3101;
        public const string _Utilities_Button_Converter_Name     = "DWG↔DXF Converter";
        public const string _Utilities_Button_Converter_Hint     = "Convert between DWG and DXF formats.";
        public const string _Utilities_Button_Converter_Callback = nameof(LORLETIA.ProjectAssistant.SwAddin.OnOpenConverter);

        /// <summary>
        /// A one-element array; the trailing comma after the only ID is allowed in C# array
        /// initializers.
        /// </summary>
        public static readonly int[] _Utilities_cmdGroup_KnownButtonIDs = new int[]
        {
            _Utilities_Button_Converter_ID,
        };
    }
}
