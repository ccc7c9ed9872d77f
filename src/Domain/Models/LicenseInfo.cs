/*
 * Holds a licence's machine code, licensee, issue date and optional expiry, and derives the last
 * valid date from the policy maximum for the issue date.
 */
using System;
using LORLETIA.ProjectAssistant.Domain.Services;

namespace LORLETIA.ProjectAssistant.Domain.Models
{
    public sealed class LicenseInfo
    {
        public string MachineCode { get; }
        public string LicensedTo { get; }
        public DateTime IssuedOn { get; }
        public DateTime? ExpiresOn { get; }

        public DateTime ValidUntil
        {
            get
            {
                DateTime policyMax = LicensePolicy.GetMaxValidUntil(IssuedOn);

                if (ExpiresOn.HasValue)
                {
                    // Only the expiry's date part is compared and returned, so its time of day is
                    // dropped; the earlier of it and the policy maximum wins.
                    return ExpiresOn.Value.Date < policyMax
                        ? ExpiresOn.Value.Date
                        : policyMax;
                }

                return policyMax;
            }
        }

        public LicenseInfo(
            string machineCode,
            string licensedTo,
            DateTime issuedOn,
            DateTime? expiresOn)
        {
            // Null strings become empty, so these properties never return null.
            MachineCode = machineCode ?? string.Empty;
            LicensedTo = licensedTo ?? string.Empty;
            IssuedOn = issuedOn;
            ExpiresOn = expiresOn;
        }
    }
}
