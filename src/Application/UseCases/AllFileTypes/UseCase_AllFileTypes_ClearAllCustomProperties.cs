/*
 * Execute and the constructor have empty bodies, so running this use case changes nothing.
 */
namespace LORLETIA.ProjectAssistant.Application.UseCases.AllFileTypes
{
    public sealed class UseCase_AllFileTypes_ClearAllCustomProperties
    {
        public UseCase_AllFileTypes_ClearAllCustomProperties()
        {
        }

        public void Execute()
        {
        }
    }
}
