/*
 * Shows the user one message that combines the add-in version and build name, both fixed at
 * construction, with the language code that is current when Execute runs.
 */
using LORLETIA.ProjectAssistant.Domain.Ports;
using Strings = LORLETIA.ProjectAssistant.Localization.Strings;

namespace LORLETIA.ProjectAssistant.Application.UseCases.Application
{
    public class UseCase_Application_ShowAddinInfo
    {
        private readonly IUserNotifier _userNotifier;
        private readonly string _version;
        private readonly string _buildName;

        public UseCase_Application_ShowAddinInfo(IUserNotifier userNotifier, string version, string buildName)
        {
            _userNotifier = userNotifier;
            _version = version;
            _buildName = buildName;
        }

        public void Execute()
        {
            // Arguments reach the template in this order: version, build name, language code.
            _userNotifier.ShowMessage(Strings.Format("AddinInfo.Message", _version, _buildName, Strings.CurrentLanguageCode));
        }
    }
}
