/*
 * Mass units numbered from 1, so a default value of zero matches none.
 */
namespace LORLETIA.ProjectAssistant.Domain.Enums
{
    public enum MassUnit
    {
        Kilograms = 1,
        Grams = 2,
        Pounds = 3
    }
}
