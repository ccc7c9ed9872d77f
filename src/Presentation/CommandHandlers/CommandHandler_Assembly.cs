/*
 * Turns assembly commands into use case runs. Each handler builds fresh host-backed gateways and a
 * notifier from the stored host reference, then runs the use case through ExecuteSafely, so an
 * exception becomes a localized error message instead of escaping to the host. Save bodies runs in
 * stages: prepare a plan, let the user confirm items in a dialog, then execute only the confirmed
 * items.
 */
using System;
using LORLETIA.ProjectAssistant.Application.UseCases.Assemblies;
using LORLETIA.ProjectAssistant.Infrastructure.SolidWorks;
using LORLETIA.ProjectAssistant.Presentation.Forms;
using LORLETIA.ProjectAssistant.Presentation.PropertyPages;

namespace LORLETIA.ProjectAssistant.Presentation.CommandHandlers
{
    public class CommandHandler_Assembly
    {
        private readonly SldWorks.ISldWorks _swApp;

        public CommandHandler_Assembly(SldWorks.ISldWorks swApp)
        {
            _swApp = swApp;
        }

        public void OnMoveComponentToOrigin()
        {
            var documentGateway = new SolidWorksActiveDocumentGateway(_swApp);
            var componentGateway = new SolidWorksAssemblyComponentGateway(_swApp);
            var userNotifier = new SolidWorksUserNotifier(_swApp);
            var useCase = new UseCase_Assembly_MoveComponentToOrigin(documentGateway, componentGateway, userNotifier);
            ExecuteSafely(useCase.Execute);
        }

        public void OnStandardizeParts()
        {
            var documentGateway = new SolidWorksActiveDocumentGateway(_swApp);
            var standardizationGateway = new SolidWorksAssemblyStandardizationGateway(_swApp);
            var userNotifier = new SolidWorksUserNotifier(_swApp);
            var useCase = new UseCase_Assembly_StandardizeParts(documentGateway, standardizationGateway, userNotifier);

            // The property page receives the run step as a callback, so the use case executes only
            // when the page supplies options. Failures in that run are caught separately from
            // failures while showing the page.
            var propertyPage = new StandardizePartsPropertyPage(_swApp, options => ExecuteSafely(() => useCase.Execute(options)));
            ExecuteSafely(propertyPage.Show);
        }

        public void OnFixComponentToOrigin()
        {
            var documentGateway = new SolidWorksActiveDocumentGateway(_swApp);
            var componentGateway = new SolidWorksAssemblyComponentGateway(_swApp);
            var userNotifier = new SolidWorksUserNotifier(_swApp);
            var useCase = new UseCase_Assembly_FixComponentToOrigin(documentGateway, componentGateway, userNotifier);
            ExecuteSafely(useCase.Execute);
        }

        public void OnSaveBodies()
        {
            var documentGateway = new SolidWorksActiveDocumentGateway(_swApp);
            var saveBodiesGateway = new SolidWorksSaveBodiesGateway(_swApp);
            var fileSystemGateway = new SolidWorksFileSystemGateway();
            var userNotifier = new SolidWorksUserNotifier(_swApp);
            var useCase = new UseCase_Assembly_SaveBodies(documentGateway, saveBodiesGateway, fileSystemGateway, userNotifier);

            // Prepare runs under ExecuteSafely, so an exception here is turned into the error message.
            Domain.Models.SaveBodiesPlan plan = null;
            ExecuteSafely(() => plan = useCase.Prepare());
            // Null means either Prepare threw, leaving plan unassigned, or it returned no plan;
            // either way nothing further runs.
            if (plan == null)
                return;
            if (plan.IsBlocked)
            {
                userNotifier.ShowWarningMessage(plan.BlockingMessage);
                return;
            }

            // Lets the dialog check, for each proposed file name, whether a file of that name
            // already exists in the plan's target folder.
            Func<string, bool> fileExists = fileName => fileSystemGateway.FileExists(System.IO.Path.Combine(plan.TargetFolderPath, fileName));

            // This dialog call is not wrapped in ExecuteSafely, so an exception it raises
            // propagates to the caller. The host main window handle is passed as the last
            // argument.
            var confirmedItems = SaveBodiesForm.Show(
                plan.ComponentName,
                plan.TargetFolderPath,
                plan.Items,
                fileExists,
                saveBodiesGateway.HighlightCutListFolder,
                saveBodiesGateway.RestoreComponentSelection,
                SolidWorksMainWindow.GetHandle(_swApp));
            // A null result ends the command without executing the use case.
            if (confirmedItems == null)
                return;

            ExecuteSafely(() => useCase.Execute(confirmedItems));
        }

        private void ExecuteSafely(Action execute)
        {
            try
            {
                execute();
            }
            catch (Exception ex)
            {
                var userNotifier = new SolidWorksUserNotifier(_swApp);
                // The notifier is created afresh here rather than taken from the handler, so this
                // path works for every command whatever that command built.
                userNotifier.ShowMessage(Localization.Strings.Format("Common.UnexpectedError", ex.Message));
            }
        }
    }
}
