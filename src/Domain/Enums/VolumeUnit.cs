namespace LORLETIA.ProjectAssistant.Domain.Enums
{
    /// <summary>
    /// Enumerates supported volume units.
    /// </summary>
    public enum VolumeUnit
    {
        /// <summary>
        /// Cubic centimeters.
        /// </summary>
        CentimetersCubed = 1,

        /// <summary>
        /// Cubic meters.
        /// </summary>
        MetersCubed = 2,

        /// <summary>
        /// Cubic inches.
        /// </summary>
        InchesCubed = 3,

        /// <summary>
        /// Liters.
        /// </summary>
        Liters = 4
    }
}
