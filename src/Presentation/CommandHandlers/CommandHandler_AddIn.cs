/*
 * Handles the add-in info command. It reads the product version from the running assembly's file
 * and strips any build metadata. It pairs that version with a localized build label and hands both
 * to the show-info use case, which reports through the host's notifier.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using LORLETIA.ProjectAssistant.Application.UseCases.Application;
using LORLETIA.ProjectAssistant.Infrastructure.SolidWorks;
using LORLETIA.ProjectAssistant.Localization;

namespace LORLETIA.ProjectAssistant.Presentation.CommandHandlers
{
    public class CommandHandler_AddIn
    {
        private readonly SldWorks.ISldWorks _swApp;

        public CommandHandler_AddIn(SldWorks.ISldWorks swApp)
        {
            _swApp = swApp;
        }

        public void OnShowAddinInfo()
        {
            var useCase = new UseCase_Application_ShowAddinInfo(
                new SolidWorksUserNotifier(_swApp),
                GetVersion(),
                GetBuildName());
            useCase.Execute();
        }

        private static string GetVersion()
        {
            string informationalVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;

            // Everything after the first '+' counts as build metadata. For example, "2.1.0+abc"
            // gives index 5 and returns "2.1.0", while a value with no '+' is returned whole.
            int buildMetadataIndex = informationalVersion.IndexOf('+');
            if (buildMetadataIndex < 0)
                return informationalVersion;

            return informationalVersion.Substring(0, buildMetadataIndex);
        }

        private static string GetBuildName()
        {
            return Strings.Get("AddinInfo.Build.Production");
        }
    }
}
