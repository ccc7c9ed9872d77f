/*
 * Shows a fixed test message to the user through the notifier supplied to the constructor whenever
 * Execute runs.
 */
using LORLETIA.ProjectAssistant.Domain.Ports;

namespace LORLETIA.ProjectAssistant.Application.UseCases.Application
{
    public class UseCase_Application_ShowTestMessage
    {
        private readonly IUserNotifier _userNotifier;

        public UseCase_Application_ShowTestMessage(IUserNotifier userNotifier)
        {
            _userNotifier = userNotifier;
        }

        public void Execute()
        {
            _userNotifier.ShowMessage("That's a test message!");
        }
    }
}
