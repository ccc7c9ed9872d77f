/*
 * Routes the clear-all-custom-properties command to its use case. A new use case is created on
 * every call and run with no error handling at this level.
 */
using LORLETIA.ProjectAssistant.Application.UseCases.AllFileTypes;

namespace LORLETIA.ProjectAssistant.Presentation.CommandHandlers
{
    public class CommandHandler_All_File_Types
    {
        private readonly SldWorks.ISldWorks _swApp;

        public CommandHandler_All_File_Types(SldWorks.ISldWorks swApp)
        {
            _swApp = swApp;
        }

        public void OnClearAllCustomProperties()
        {
            var useCase = new UseCase_AllFileTypes_ClearAllCustomProperties();
            useCase.Execute();
        }
    }
}
