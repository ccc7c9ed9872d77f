/*
 * Collects the settings for standardizing parts on a host property manager page and passes them,
 * as one PartStandardizationOptions, to the delegate given to the constructor, but only when the
 * page is closed with OK. Show builds the groups, check boxes, combo boxes and text box from the
 * current field values, then hands the page to the host with Show2. The host then calls the public
 * handler methods: each one writes the control's new value into a field and re-applies which
 * dependent controls are enabled. OnClose records why the page closed, and AfterClose reads that
 * reason, so the delegate runs only after the page has gone. _page is set only while Show2 runs,
 * so callbacks made at any other time update the fields without touching controls.
 */
using System;
using LORLETIA.ProjectAssistant.Domain.Enums;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Localization;
using SldWorks;
using SolidWorks.Interop.swpublished;
using SwConst;

namespace LORLETIA.ProjectAssistant.Presentation.PropertyPages
{
    /// <summary>
    /// Property manager page holding one control per field of <see cref="PartStandardizationOptions"/>:
    /// which documents (sub-assemblies, assemblies, a file name filter), the isometric view and
    /// bounding box, and each unit with its own check box. OK hands the options to the action;
    /// Cancel changes nothing.
    /// </summary>
    /// <remarks>
    /// The page is its own handler. Its callbacks are public and keep the page's state themselves,
    /// so the page can be driven without being shown; the controls only exist while it is shown.
    /// Combo box items are the enum members in declaration order, so an item index selects
    /// the member at that position.
    /// </remarks>
    public sealed class StandardizePartsPropertyPage : IPropertyManagerPage2Handler9
    {
        /// <summary>
        /// Control ids must be unique on the page, because the callbacks receive only the id and
        /// the switches below use it to find the field; the groups and the label take the free ids
        /// 1, 4, 7 and 10.
        /// </summary>
        public const int IncludeSubAssembliesCheckboxId = 2;
        public const int IncludeAssembliesCheckboxId = 3;
        public const int NameFilterModeComboboxId = 5;
        public const int NameFilterTextboxId = 6;
        public const int IsometricViewCheckboxId = 8;
        public const int BoundingBoxCheckboxId = 9;
        public const int LinearUnitsCheckboxId = 11;
        public const int LinearUnitComboboxId = 12;
        public const int DualLinearUnitsCheckboxId = 13;
        public const int DualLinearUnitComboboxId = 14;
        public const int MassUnitsCheckboxId = 15;
        public const int MassUnitComboboxId = 16;
        public const int VolumeUnitsCheckboxId = 17;
        public const int VolumeUnitComboboxId = 18;
        /// <summary>
        /// Taken from PropertyPageControls, which adds that button in AddSubscribeGroup, so that
        /// OnButtonPress can match it by the same value.
        /// </summary>
        public const int SubscribeButtonId = PropertyPageControls.SubscribeButtonId;

        private const int DocumentsGroupId = 1;
        private const int NameFilterLabelId = 4;
        private const int ViewGroupId = 7;
        private const int UnitsGroupId = 10;

        /// <summary>
        /// Enum members in declaration order; combo box item i is member i. Show builds the item
        /// texts from these arrays, and OnComboboxSelectionChanged reads the chosen member from
        /// them, so adding or reordering an enum member changes the order of the items on the page.
        /// </summary>
        private static readonly LinearUnit[] LinearUnits = (LinearUnit[])Enum.GetValues(typeof(LinearUnit));
        private static readonly MassUnit[] MassUnits = (MassUnit[])Enum.GetValues(typeof(MassUnit));
        private static readonly VolumeUnit[] VolumeUnits = (VolumeUnit[])Enum.GetValues(typeof(VolumeUnit));
        private static readonly NameFilterMode[] NameFilterModes = (NameFilterMode[])Enum.GetValues(typeof(NameFilterMode));

        /// <summary>
        /// Runs only from AfterClose, at most once for each close with OK.
        /// </summary>
        private readonly ISldWorks _swApp;
        private readonly Action<PartStandardizationOptions> _standardize;

        /// <summary>
        /// These initial values are the page's defaults: sub-assemblies included, assemblies not,
        /// no name filter, view and bounding box on, linear and mass units on, dual linear and
        /// volume units off. They are never reset, so showing the same instance again starts from
        /// the last choices.
        /// </summary>
        private bool _includeSubAssemblies = true;
        private bool _includeAssemblies;
        private NameFilterMode _nameFilterMode = NameFilterMode.None;
        private string _nameFilterText = string.Empty;
        private bool _standardizeIsometricView = true;
        private bool _standardizeBoundingBox = true;
        private bool _standardizeUnitsLinear = true;
        private LinearUnit _linearUnit = LinearUnit.Millimeters;
        private bool _standardizeUnitsDualLinear;
        private LinearUnit _dualLinearUnit = LinearUnit.Inches;
        private bool _standardizeUnitsMass = true;
        private MassUnit _massUnit = MassUnit.Kilograms;
        private bool _standardizeUnitsVolume;
        private VolumeUnit _volumeUnit = VolumeUnit.CentimetersCubed;
        /// <summary>
        /// Host close reason stored by OnClose and compared with the OK value in AfterClose; 0
        /// means that no close has been recorded since the last run.
        /// </summary>
        private int _closeReason;

        /// <summary>
        /// Non-null only while Show2 runs; EnableDependentControls and Enable reach the controls
        /// through it.
        /// </summary>
        private PropertyManagerPage2? _page;

        /// <param name="standardize">Called with the options when the page is closed with OK.</param>
        public StandardizePartsPropertyPage(ISldWorks swApp, Action<PartStandardizationOptions> standardize)
        {
            // swApp is not checked; it goes unchanged to CreatePage and OpenChannel.
            if (standardize == null)
                throw new ArgumentNullException(nameof(standardize));

            _swApp = swApp;
            _standardize = standardize;
        }

        /// <summary>
        /// Builds the page and shows it; throws InvalidOperationException with a localized message
        /// when the host cannot create it.
        /// </summary>
        public void Show()
        {
            // Passing this as the handler makes the host call the public callbacks below for this
            // page.
            PropertyManagerPage2 page = PropertyPageControls.CreatePage(_swApp, Strings.Get("StandardizePage.Title"), this);

            var documentsGroup = PropertyPageControls.AddGroup(
                page, DocumentsGroupId, Strings.Get("StandardizePage.DocumentsGroup"));
            AddCheckbox(documentsGroup, IncludeSubAssembliesCheckboxId, Strings.Get("StandardizePage.IncludeSubAssemblies"),
                Strings.Get("StandardizePage.IncludeSubAssemblies.Tip"), _includeSubAssemblies);
            AddCheckbox(documentsGroup, IncludeAssembliesCheckboxId, Strings.Get("StandardizePage.IncludeAssemblies"),
                Strings.Get("StandardizePage.IncludeAssemblies.Tip"), _includeAssemblies);
            // The label carries the filter caption; the combo box and the text box below get the
            // same string as their own captions.
            PropertyPageControls.AddControl(documentsGroup, NameFilterLabelId, swPropertyManagerPageControlType_e.swControlType_Label,
                Strings.Get("StandardizePage.NameFilter"), string.Empty, false);
            // Item texts follow the order of NameFilterModes, so the index from Array.IndexOf
            // selects the item for _nameFilterMode; with the default None, that is None's position
            // in the enum.
            string[] filterTexts = Array.ConvertAll(NameFilterModes, GetNameFilterModeText);

            AddCombobox(documentsGroup, NameFilterModeComboboxId, Strings.Get("StandardizePage.NameFilter"),
                false, filterTexts, Array.IndexOf(NameFilterModes, _nameFilterMode));
            var filterTextbox = (PropertyManagerPageTextbox)PropertyPageControls.AddControl(documentsGroup, NameFilterTextboxId,
                swPropertyManagerPageControlType_e.swControlType_Textbox,
                Strings.Get("StandardizePage.NameFilter"), Strings.Get("StandardizePage.NameFilterText.Tip"), false);
            // The text box starts with the last text typed even when the mode is None;
            // EnableDependentControls then disables it.
            filterTextbox.Text = _nameFilterText;

            var viewGroup = PropertyPageControls.AddGroup(
                page, ViewGroupId, Strings.Get("StandardizePage.ViewGroup"));
            AddCheckbox(viewGroup, IsometricViewCheckboxId, Strings.Get("StandardizePage.IsometricView"),
                Strings.Get("StandardizePage.IsometricView.Tip"), _standardizeIsometricView);
            AddCheckbox(viewGroup, BoundingBoxCheckboxId, Strings.Get("StandardizePage.BoundingBox"),
                Strings.Get("StandardizePage.BoundingBox.Tip"), _standardizeBoundingBox);

            string[] linearTexts = Array.ConvertAll(LinearUnits, GetLinearUnitText);
            string[] massTexts = Array.ConvertAll(MassUnits, GetMassUnitText);
            string[] volumeTexts = Array.ConvertAll(VolumeUnits, GetVolumeUnitText);

            var unitsGroup = PropertyPageControls.AddGroup(
                page, UnitsGroupId, Strings.Get("StandardizePage.UnitsGroup"));
            AddCheckbox(unitsGroup, LinearUnitsCheckboxId, Strings.Get("StandardizePage.LinearUnit"),
                Strings.Get("StandardizePage.LinearUnit.Tip"), _standardizeUnitsLinear);
            // Passes true for indent, which sets each unit list off under its check box; the name
            // filter combo box passes false.
            AddCombobox(unitsGroup, LinearUnitComboboxId, Strings.Get("StandardizePage.LinearUnit"),
                true, linearTexts, Array.IndexOf(LinearUnits, _linearUnit));
            AddCheckbox(unitsGroup, DualLinearUnitsCheckboxId, Strings.Get("StandardizePage.DualLinearUnit"),
                Strings.Get("StandardizePage.DualLinearUnit.Tip"), _standardizeUnitsDualLinear);
            // The dual unit list reuses linearTexts, because both lists hold LinearUnit members
            // and index into the same LinearUnits array.
            AddCombobox(unitsGroup, DualLinearUnitComboboxId, Strings.Get("StandardizePage.DualLinearUnit"),
                true, linearTexts, Array.IndexOf(LinearUnits, _dualLinearUnit));
            AddCheckbox(unitsGroup, MassUnitsCheckboxId, Strings.Get("StandardizePage.MassUnit"),
                Strings.Get("StandardizePage.MassUnit.Tip"), _standardizeUnitsMass);
            AddCombobox(unitsGroup, MassUnitComboboxId, Strings.Get("StandardizePage.MassUnit"),
                true, massTexts, Array.IndexOf(MassUnits, _massUnit));
            AddCheckbox(unitsGroup, VolumeUnitsCheckboxId, Strings.Get("StandardizePage.VolumeUnit"),
                Strings.Get("StandardizePage.VolumeUnit.Tip"), _standardizeUnitsVolume);
            AddCombobox(unitsGroup, VolumeUnitComboboxId, Strings.Get("StandardizePage.VolumeUnit"),
                true, volumeTexts, Array.IndexOf(VolumeUnits, _volumeUnit));

            PropertyPageControls.AddSubscribeGroup(page);

            // _page must be set before EnableDependentControls, so that the initial enabled state
            // matches the fields (for example, the dual linear list starts disabled because
            // _standardizeUnitsDualLinear is false). It must also be set before Show2, so that
            // callbacks made while the page is shown can reach the controls.
            _page = page;
            EnableDependentControls();
            try
            {
                page.Show2(0);
            }
            finally
            {
                // Cleared in finally, even when Show2 throws, so that callbacks arriving after
                // Show returns change only the fields.
                _page = null;
            }
        }

        /// <summary>
        /// Stores the check box state in its field; ids of other controls match no case. The
        /// enabled state is refreshed either way.
        /// </summary>
        public void OnCheckboxCheck(int id, bool isChecked)
        {
            switch (id)
            {
                case IncludeSubAssembliesCheckboxId:
                    _includeSubAssemblies = isChecked;
                    break;
                case IncludeAssembliesCheckboxId:
                    _includeAssemblies = isChecked;
                    break;
                case IsometricViewCheckboxId:
                    _standardizeIsometricView = isChecked;
                    break;
                case BoundingBoxCheckboxId:
                    _standardizeBoundingBox = isChecked;
                    break;
                case LinearUnitsCheckboxId:
                    _standardizeUnitsLinear = isChecked;
                    break;
                case DualLinearUnitsCheckboxId:
                    _standardizeUnitsDualLinear = isChecked;
                    break;
                case MassUnitsCheckboxId:
                    _standardizeUnitsMass = isChecked;
                    break;
                case VolumeUnitsCheckboxId:
                    _standardizeUnitsVolume = isChecked;
                    break;
            }

            // Needed after each unit check box changes. For example, unchecking the linear unit
            // box sets _standardizeUnitsLinear to false, and this call then disables
            // LinearUnitComboboxId.
            EnableDependentControls();
        }

        /// <summary>An item outside the combo box's list is ignored.</summary>
        public void OnComboboxSelectionChanged(int id, int item)
        {
            // item is an index into the matching enum array. For example, item 0 on the mass list
            // selects MassUnits[0], the first declared MassUnit, while -1 or an index equal to the
            // array length leaves the field as it was.
            switch (id)
            {
                case NameFilterModeComboboxId:
                    if (item >= 0 && item < NameFilterModes.Length)
                        _nameFilterMode = NameFilterModes[item];
                    break;
                case LinearUnitComboboxId:
                    if (item >= 0 && item < LinearUnits.Length)
                        _linearUnit = LinearUnits[item];
                    break;
                case DualLinearUnitComboboxId:
                    if (item >= 0 && item < LinearUnits.Length)
                        _dualLinearUnit = LinearUnits[item];
                    break;
                case MassUnitComboboxId:
                    if (item >= 0 && item < MassUnits.Length)
                        _massUnit = MassUnits[item];
                    break;
                case VolumeUnitComboboxId:
                    if (item >= 0 && item < VolumeUnits.Length)
                        _volumeUnit = VolumeUnits[item];
                    break;
            }

            // The refresh matters for the name filter mode: choosing any mode other than None
            // enables the filter text box, and choosing None disables it again.
            EnableDependentControls();
        }

        public void OnTextboxChanged(int id, string text)
        {
            if (id == NameFilterTextboxId)
            {
                // Null is stored as empty, so the options never carry a null filter text.
                _nameFilterText = text ?? string.Empty;
            }
        }

        public void OnButtonPress(int id)
        {
            if (id == SubscribeButtonId)
            {
                // What the button does is left entirely to PropertyPageControls.OpenChannel; the
                // page keeps no state for it.
                PropertyPageControls.OpenChannel(_swApp);
            }
        }

        public void OnClose(int reason)
        {
            // Only records the reason; the standardization itself waits for AfterClose.
            _closeReason = reason;
        }

        /// <summary>
        /// Standardizes only after OK, once the page has gone, so the run's prompts and messages
        /// are not hidden behind it.
        /// </summary>
        public void AfterClose()
        {
            // Any reason other than OK, such as Cancel, returns without calling the delegate and
            // leaves _closeReason unchanged.
            if (_closeReason != (int)swPropertyManagerPageCloseReasons_e.swPropertyManagerPageClose_Okay)
            {
                return;
            }

            // Reset before the delegate runs, so that a later AfterClose without a new OK close
            // does not start the run again, even if the delegate throws.
            _closeReason = 0;
            // The arguments are positional, and their order differs from the order of the
            // controls: the filter mode, the filter text and the include-assemblies flag come
            // last. Any change to the constructor's parameters must be mirrored here.
            _standardize(new PartStandardizationOptions(
                _includeSubAssemblies,
                _standardizeIsometricView,
                _standardizeBoundingBox,
                _standardizeUnitsLinear,
                _linearUnit,
                _standardizeUnitsDualLinear,
                _dualLinearUnit,
                _standardizeUnitsMass,
                _massUnit,
                _standardizeUnitsVolume,
                _volumeUnit,
                _nameFilterMode,
                _nameFilterText,
                _includeAssemblies));
        }

        /// <summary>
        /// Required by the handler interface; the page has no option buttons or list boxes, so
        /// nothing happens.
        /// </summary>
        public void OnOptionCheck(int id)
        {
        }

        public void OnListboxSelectionChanged(int id, int item)
        {
        }

        /// <summary>
        /// A unit list is usable only while its check box is checked, and the filter text only
        /// while a filter mode is chosen.
        /// </summary>
        private void EnableDependentControls()
        {
            // Before Show sets _page and after it clears it there are no controls, so the
            // callbacks change only the fields.
            if (_page == null)
            {
                return;
            }

            // Each unit list follows only its own check box; the check boxes themselves always
            // stay enabled.
            Enable(LinearUnitComboboxId, _standardizeUnitsLinear);
            Enable(DualLinearUnitComboboxId, _standardizeUnitsDualLinear);
            Enable(MassUnitComboboxId, _standardizeUnitsMass);
            Enable(VolumeUnitComboboxId, _standardizeUnitsVolume);
            // Any filter mode except None enables the text box; text typed earlier is kept in
            // _nameFilterText while the box is disabled.
            Enable(NameFilterTextboxId, _nameFilterMode != NameFilterMode.None);
        }

        private void Enable(int id, bool enabled)
        {
            // If GetControl returns something that is not an IPropertyManagerPageControl, the as
            // cast gives null and the id is skipped.
            var control = _page?.GetControl(id) as IPropertyManagerPageControl;
            if (control != null)
            {
                control.Enabled = enabled;
            }
        }

        /// <summary>
        /// Members with no case fall back to their enum name, so a newly added member still appears
        /// in the list, just without a localized text.
        /// </summary>
        private static string GetNameFilterModeText(NameFilterMode mode)
        {
            switch (mode)
            {
                case NameFilterMode.None:
                    return Strings.Get("StandardizePage.NameFilter.None");
                case NameFilterMode.StartsWith:
                    return Strings.Get("StandardizePage.NameFilter.StartsWith");
                case NameFilterMode.Contains:
                    return Strings.Get("StandardizePage.NameFilter.Contains");
                case NameFilterMode.DoesNotContain:
                    return Strings.Get("StandardizePage.NameFilter.DoesNotContain");
                default:
                    return mode.ToString();
            }
        }

        /// <summary>
        /// Same pattern as the filter mode texts: known units get localized strings, and any other
        /// member shows its enum name.
        /// </summary>
        private static string GetLinearUnitText(LinearUnit unit)
        {
            switch (unit)
            {
                case LinearUnit.Millimeters:
                    return Strings.Get("StandardizePage.Unit.Millimeters");
                case LinearUnit.Meters:
                    return Strings.Get("StandardizePage.Unit.Meters");
                case LinearUnit.Inches:
                    return Strings.Get("StandardizePage.Unit.Inches");
                default:
                    return unit.ToString();
            }
        }

        /// <summary>
        /// Item order comes from MassUnits, not from the order of these cases.
        /// </summary>
        private static string GetMassUnitText(MassUnit unit)
        {
            switch (unit)
            {
                case MassUnit.Kilograms:
                    return Strings.Get("StandardizePage.Unit.Kilograms");
                case MassUnit.Grams:
                    return Strings.Get("StandardizePage.Unit.Grams");
                case MassUnit.Pounds:
                    return Strings.Get("StandardizePage.Unit.Pounds");
                default:
                    return unit.ToString();
            }
        }

        /// <summary>
        /// Item order comes from VolumeUnits, not from the order of these cases.
        /// </summary>
        private static string GetVolumeUnitText(VolumeUnit unit)
        {
            switch (unit)
            {
                case VolumeUnit.CentimetersCubed:
                    return Strings.Get("StandardizePage.Unit.CentimetersCubed");
                case VolumeUnit.MetersCubed:
                    return Strings.Get("StandardizePage.Unit.MetersCubed");
                case VolumeUnit.InchesCubed:
                    return Strings.Get("StandardizePage.Unit.InchesCubed");
                case VolumeUnit.Liters:
                    return Strings.Get("StandardizePage.Unit.Liters");
                default:
                    return unit.ToString();
            }
        }

        /// <summary>
        /// Check boxes are never indented (last argument false); the box starts with the state
        /// passed in, which Show takes from the matching field.
        /// </summary>
        private static void AddCheckbox(IPropertyManagerPageGroup group, int id, string caption, string tip, bool isChecked)
        {
            var checkbox = (PropertyManagerPageCheckbox)PropertyPageControls.AddControl(group, id,
                swPropertyManagerPageControlType_e.swControlType_Checkbox, caption, tip, false);
            checkbox.Checked = isChecked;
        }

        private static void AddCombobox(IPropertyManagerPageGroup group, int id, string caption, bool indent, string[] items, int selection)
        {
            var combobox = (PropertyManagerPageCombobox)PropertyPageControls.AddControl(group, id,
                swPropertyManagerPageControlType_e.swControlType_Combobox, caption, string.Empty, indent);
            combobox.AddItems(items);
            // The host's selection property is a short, so the index is narrowed here; if a field
            // holds a value missing from its array, Array.IndexOf gives -1 and that value is
            // passed on unchanged.
            combobox.CurrentSelection = (short)selection;
        }
    }
}
