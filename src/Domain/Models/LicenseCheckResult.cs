/*
 * Immutable pair of a check status and the decoded license, which early failures leave null;
 * IsValid holds only when Status is Valid.
 */
using LORLETIA.ProjectAssistant.Domain.Enums;

namespace LORLETIA.ProjectAssistant.Domain.Models
{
    public sealed class LicenseCheckResult
    {
        public LicenseStatus Status { get; }
        public LicenseInfo License { get; }

        public bool IsValid
        {
            get { return Status == LicenseStatus.Valid; }
        }

        public LicenseCheckResult(LicenseStatus status, LicenseInfo license)
        {
            Status = status;
            License = license;
        }
    }
}
