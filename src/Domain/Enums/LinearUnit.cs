/*
 * Length units with explicit values starting at 1, so zero names no unit.
 */
namespace LORLETIA.ProjectAssistant.Domain.Enums
{
    public enum LinearUnit
    {
        Millimeters = 1,
        Meters = 2,
        Inches = 3
    }
}
