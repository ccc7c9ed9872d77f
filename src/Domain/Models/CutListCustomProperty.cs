/*
 * Holds one custom property for CutListCustomPropertyBuilder to produce: a name, a value and two
 * write flags. Null name or value becomes empty.
 */
namespace LORLETIA.ProjectAssistant.Domain.Models
{
    public sealed class CutListCustomProperty
    {
        public string Name { get; }
        public string Value { get; }
        public bool OverwriteExisting { get; }
        public bool SkipIfCurrentlyLinked { get; }

        public CutListCustomProperty(
            string name,
            string value,
            bool overwriteExisting,
            bool skipIfCurrentlyLinked = false)
        {
            Name = name ?? string.Empty;
            Value = value ?? string.Empty;
            OverwriteExisting = overwriteExisting;
            SkipIfCurrentlyLinked = skipIfCurrentlyLinked;
        }
    }
}
