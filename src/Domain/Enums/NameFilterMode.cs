/*
 * Ways to match a name; None has value 0 and is therefore the default.
 */
namespace LORLETIA.ProjectAssistant.Domain.Enums
{
    public enum NameFilterMode
    {
        None,
        StartsWith,
        Contains,
        DoesNotContain
    }
}
