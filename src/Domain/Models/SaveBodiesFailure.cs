/*
 * Immutable record of one part that could not be saved, with its reason, and nulls stored as
 * empty.
 */
namespace LORLETIA.ProjectAssistant.Domain.Models
{
    public sealed class SaveBodiesFailure
    {
        public string PartName { get; }
        public string Reason { get; }

        public SaveBodiesFailure(string partName, string reason)
        {
            PartName = partName ?? string.Empty;
            Reason = reason ?? string.Empty;
        }
    }
}
