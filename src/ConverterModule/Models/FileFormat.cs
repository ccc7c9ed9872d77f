/*
 * Distinguishes DWG and DXF file formats, with Unknown as a third value.
 */
namespace LORLETIA.ProjectAssistant.ConverterModule.Models
{
    public enum FileFormat
    {
        Dwg,
        Dxf,
        Unknown
    }
}
