// Stand-in for the CAD system's API constants: only the enums and values the add-in uses.
// The values are the stand-in's own; where the add-in compares a raw number, they agree with it.
namespace SwConst
{
    [System.Flags] public enum swCommandItemType_e { swMenuItem = 1, swToolbarItem = 2 }
    /// <summary>
    /// Only four document types exist in this stub; the host's enum also has others, such as
    /// layouts, which MapDocumentType turns into Unknown.
    /// </summary>
    public enum swDocumentTypes_e { swDocNONE = 0, swDocPART = 1, swDocASSEMBLY = 2, swDocDRAWING = 3 }
    public enum swCommandTabButtonTextDisplayStyle_e { swCommandTabButton_TextHorizontal = 1 }
    public enum swPropertyManagerPageControlType_e { swControlType_Label = 1, swControlType_Checkbox = 2, swControlType_Button = 3, swControlType_Option = 4, swControlType_Textbox = 5, swControlType_Listbox = 6, swControlType_Combobox = 7 }
    public enum swPropertyManagerPageControlLeftAlign_e { swControlAlign_LeftEdge = 1, swControlAlign_Indent = 2 }
    [System.Flags] public enum swPropertyManagerPageOptions_e { swPropertyManagerOptions_OkayButton = 1, swPropertyManagerOptions_CancelButton = 2 }
    /// <summary>
    /// This stub has only OK and Cancel. The host's enum gives further close reasons, and
    /// AfterClose treats each of them like Cancel.
    /// </summary>
    public enum swPropertyManagerPageCloseReasons_e { swPropertyManagerPageClose_Okay = 1, swPropertyManagerPageClose_Cancel = 2 }
    [System.Flags] public enum swAddGroupBoxOptions_e { swGroupBoxOptions_Visible = 1 }
    [System.Flags] public enum swAddControlOptions_e { swControlOptions_Visible = 1, swControlOptions_Enabled = 2 }
    public enum swAddComponentConfigOptions_e { swAddComponentConfigOptions_CurrentSelectedConfig = 0 }
    public enum swBodyType_e { swSolidBody = 0 }
    public enum swComponentSuppressionState_e { swComponentSuppressed = 0, swComponentLightweight = 1, swComponentFullyResolved = 2, swComponentFullyLightweight = 4 }
    public enum swOpenDocOptions_e { swOpenDocOptions_Silent = 1 }
    public enum swSaveAsOptions_e { swSaveAsOptions_Silent = 1 }
    public enum swSaveAsVersion_e { swSaveAsCurrentVersion = 0 }
    public enum swSelectType_e { swSelFACES = 2, swSelEDGES = 1, swSelVERTICES = 3, swSelCOMPONENTS = 20, swSelDRAWINGVIEWS = 12, swSelSOLIDBODIES = 76 }
    public enum swUserPreferenceStringValue_e { swFileLocationsDocumentTemplates = 1, swDefaultTemplatePart = 8 }
    public enum swCustomPropertyAddOption_e { swCustomPropertyOnlyIfNew = 0, swCustomPropertyDeleteAndAdd = 1 }
    public enum swStandardViews_e { swFrontView = 1, swIsometricView = 7 }
    public enum swBalloonFit_e { swBF_Tight = 1 }
    public enum swBalloonStyle_e { swBS_Circular = 1 }
    public enum swBalloonTextContent_e { swBalloonTextItemNumber = 1, swBalloonTextCustom = 2 }
    public enum swCutListType_e { swSolidBodyCutList = 1, swSheetmetalCutlist = 2, swWeldmentCutlist = 3 }
    public enum swViewEntityType_e { swViewEntityType_Edge = 1 }
    public enum swCustomInfoType_e { swCustomInfoText = 30 }
    public enum swDeleteSelectionOptions_e { swDelete_Children = 2 }
    public enum swFeatureNameID_e { swFmBoundingBox = 1 }
    public enum swFileLoadError_e { swFileNotFoundError = 2, swInvalidFileTypeError = 1024, swFutureVersion = 8192, swFileRequiresRepairError = 65536, swFileCriticalDataRepairError = 131072, swLowResourcesError = 32768, swApplicationBusy = 16384 }
    public enum swGlobalBoundingBoxFitOptions_e { swBoundingBoxType_BestFitSize = 1 }
    public enum swLengthUnit_e { swMM = 0, swMETER = 2, swINCHES = 3 }
    public enum swRebuildOnActivation_e { swUserDecision = 0 }
    public enum swUnitSystem_e { swUnitSystem_Custom = 4 }
    public enum swUnitsMassPropMass_e { swUnitsMassPropMass_Grams = 1, swUnitsMassPropMass_Kilograms = 3, swUnitsMassPropMass_Pounds = 4 }
    public enum swUnitsMassPropVolume_e { swUnitsMassPropVolume_Meters3 = 1, swUnitsMassPropVolume_Liters = 2, swUnitsMassPropVolume_Centimeters3 = 3, swUnitsMassPropVolume_Inches3 = 4 }
    public enum swUserPreferenceIntegerValue_e { swUnitSystem = 1, swUnitsLinear = 2, swUnitsDualLinear = 3, swUnitsMassPropMass = 4, swUnitsMassPropVolume = 5 }
    public enum swUserPreferenceOption_e { swDetailingNoOptionSpecified = 0 }
    public enum swUserPreferenceToggle_e { swViewDispGlobalBBox = 1 }
}
