/*
 * Holds one file conversion: source and destination paths, both formats, a status that starts as
 * Pending, and an error message.
 */
namespace LORLETIA.ProjectAssistant.ConverterModule.Models
{
    public class ConversionJob
    {
        public string SourcePath { get; set; } = null;
        public string DestinationPath { get; set; } = null;
        public FileFormat SourceFormat { get; set; }
        public FileFormat TargetFormat { get; set; }
        public ConversionStatus Status { get; set; } = ConversionStatus.Pending;
        public string ErrorMessage { get; set; } = null;
    }
}
