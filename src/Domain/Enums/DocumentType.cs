/*
 * Document kinds; Unknown has value 0, so a default DocumentType reads as Unknown.
 */
namespace LORLETIA.ProjectAssistant.Domain.Enums
{
    public enum DocumentType
    {
        Unknown,
        Part,
        Assembly,
        Drawing
    }
}
