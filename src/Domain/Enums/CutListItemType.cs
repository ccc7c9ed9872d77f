/*
 * Kinds of cut-list item, numbered from 1, so a value of zero matches no member.
 */
namespace LORLETIA.ProjectAssistant.Domain.Enums
{
    public enum CutListItemType
    {
        Solid = 1,
        Sheet = 2,
        Weldment = 3
    }
}
