/*
 * Immutable settings for a part standardization run. Each Standardize flag is paired with the unit
 * it applies, and every unit is stored even when its flag is false, so readers must check the flag
 * before using the unit. A name filter mode and text, and two separate flags for assemblies and
 * sub-assemblies, set the scope of the run.
 */
using LORLETIA.ProjectAssistant.Domain.Enums;

namespace LORLETIA.ProjectAssistant.Domain.Models
{
    public sealed class PartStandardizationOptions
    {
        public bool IncludeSubAssemblies { get; }
        public bool StandardizeIsometricView { get; }
        public bool StandardizeBoundingBox { get; }
        public bool StandardizeUnitsLinear { get; }
        public LinearUnit LinearUnit { get; }
        public bool StandardizeUnitsDualLinear { get; }
        public LinearUnit DualLinearUnit { get; }
        public bool StandardizeUnitsMass { get; }
        public MassUnit MassUnit { get; }
        public bool StandardizeUnitsVolume { get; }
        public VolumeUnit VolumeUnit { get; }
        public NameFilterMode NameFilterMode { get; }
        public string NameFilterText { get; }
        public bool IncludeAssemblies { get; }

        /// <summary>
        /// Many parameters share the bool type or the same enum, so swapping two positional
        /// arguments still compiles; named arguments keep the flag and unit pairs lined up. The
        /// order of the assignments below does not follow the parameter order.
        /// </summary>
        public PartStandardizationOptions(
            bool includeSubAssemblies,
            bool standardizeIsometricView,
            bool standardizeBoundingBox,
            bool standardizeUnitsLinear,
            LinearUnit linearUnit,
            bool standardizeUnitsDualLinear,
            LinearUnit dualLinearUnit,
            bool standardizeUnitsMass,
            MassUnit massUnit,
            bool standardizeUnitsVolume,
            VolumeUnit volumeUnit,
            NameFilterMode nameFilterMode,
            string nameFilterText,
            bool includeAssemblies)
        {
            NameFilterMode = nameFilterMode;
            // Null becomes empty, so a filter mode can be stored with no text at all.
            NameFilterText = nameFilterText ?? string.Empty;
            IncludeAssemblies = includeAssemblies;
            IncludeSubAssemblies = includeSubAssemblies;
            StandardizeIsometricView = standardizeIsometricView;
            StandardizeBoundingBox = standardizeBoundingBox;
            StandardizeUnitsLinear = standardizeUnitsLinear;
            LinearUnit = linearUnit;
            StandardizeUnitsDualLinear = standardizeUnitsDualLinear;
            DualLinearUnit = dualLinearUnit;
            StandardizeUnitsMass = standardizeUnitsMass;
            MassUnit = massUnit;
            StandardizeUnitsVolume = standardizeUnitsVolume;
            VolumeUnit = volumeUnit;
        }
    }
}
