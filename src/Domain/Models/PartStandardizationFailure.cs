/*
 * Immutable record of one part that failed standardization, holding its path and a reason, with
 * nulls stored as empty.
 */
namespace LORLETIA.ProjectAssistant.Domain.Models
{
    public sealed class PartStandardizationFailure
    {
        public string PartPath { get; }
        public string Reason { get; }

        public PartStandardizationFailure(string partPath, string reason)
        {
            PartPath = partPath ?? string.Empty;
            Reason = reason ?? string.Empty;
        }
    }
}
