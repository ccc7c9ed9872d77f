namespace LORLETIA.ProjectAssistant.Domain.Enums
{
    /// <summary>
    /// Outcome of validating a licence.
    /// </summary>
    public enum LicenseStatus
    {
        Valid,
        Missing,
        Malformed,
        InvalidSignature,
        OtherMachine,
        Expired,
        UnknownKey,
        /// <summary>
        /// Separate from Expired, so callers can tell the two outcomes apart.
        /// </summary>
        ClockTurnedBack
    }
}
