/*
 * Names five conversion states, from Pending through Converting to Completed, Failed or Cancelled.
 */
namespace LORLETIA.ProjectAssistant.ConverterModule.Models
{
    public enum ConversionStatus
    {
        Pending,
        Converting,
        Completed,
        Failed,
        Cancelled
    }
}
