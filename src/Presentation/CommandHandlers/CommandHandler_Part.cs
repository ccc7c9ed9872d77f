/*
 * Entry points for part commands. Most handlers build SolidWorks gateways, a notifier and a use
 * case on each call and run it through ExecuteSafely, which reports any exception as a localized
 * unexpected-error message. Renaming cut-list items and exporting flat patterns instead open
 * property pages and pass them callbacks. The rename page gets one that applies a prefix and
 * returns the refreshed items, and one that restores the earlier names on cancel. The export page
 * gets one that re-inserts cut-list info and rebuilds the preview, and one that runs the export
 * with the chosen options.
 */
using System;
using System.Collections.Generic;
using LORLETIA.ProjectAssistant.Application.UseCases.Parts;
using LORLETIA.ProjectAssistant.Domain.Enums;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Domain.Ports;
using LORLETIA.ProjectAssistant.Domain.Services;
using LORLETIA.ProjectAssistant.Infrastructure.SolidWorks;
using LORLETIA.ProjectAssistant.Infrastructure.SolidWorks.Services;
using LORLETIA.ProjectAssistant.Presentation.Forms;
using LORLETIA.ProjectAssistant.Presentation.PropertyPages;
using SldWorks;

namespace LORLETIA.ProjectAssistant.Presentation.CommandHandlers
{
    public class CommandHandler_Part
    {
        private readonly ISldWorks _swApp;

        public CommandHandler_Part(ISldWorks swApp)
        {
            _swApp = swApp;
        }

        public void OnSetIsometricView()
        {
            var viewService = new ActiveDocumentViewService(_swApp);
            var useCase = new UseCase_Part_SetIsometricView(viewService);
            ExecuteSafely(useCase.Execute);
        }

        public void OnRenameCutList()
        {
            var gateway = new SolidWorksActiveDocumentGateway(_swApp);
            var cutListGateway = new SolidWorksCutListGateway(_swApp);
            var nameGenerator = new CutListItemNameGenerator();
            var userNotifier = new SolidWorksUserNotifier(_swApp);
            var useCase = new UseCase_Part_RenameCutListItems(
                gateway,
                cutListGateway,
                nameGenerator,
                userNotifier);

            // The document is checked before the page is built, so the page only opens for a saved
            // part that is not in a sketch.
            ActiveDocumentInfo activeDocument = gateway.GetActiveDocument();
            string? blockingMessage = GetRenameBlockingMessage(activeDocument);
            if (blockingMessage != null)
            {
                userNotifier.ShowWarningMessage(blockingMessage);
                return;
            }

            // The file name without extension becomes the suggested prefix, or an empty string
            // when there is none.
            string defaultCustomNamePrefix = activeDocument?.FileNameWithoutExtension ?? string.Empty;
            IReadOnlyList<CutListItemInfo> initialItems = cutListGateway.GetCutListItems();
            var propertyPage = new RenameCutListPropertyPage(
                _swApp,
                defaultCustomNamePrefix,
                initialItems,
                customNamePrefix =>
                {
                    // On failure the user sees RenameCutList.Failed and the callback returns null
                    // in place of a list, so no exception reaches the page.
                    try
                    {
                        useCase.Execute(customNamePrefix);
                        return cutListGateway.GetCutListItems();
                    }
                    catch (Exception)
                    {
                        userNotifier.ShowMessage(Localization.Strings.Get("RenameCutList.Failed"));
                        return null;
                    }
                },
                (currentItems, originalItems) =>
                {
                    ExecuteSafely(() =>
                    {
                        // Items are paired by position: the i-th current item gets the i-th
                        // original name, and surplus items in the longer list are left alone; e.g.
                        // 5 current and 4 original restore 4.
                        int itemCount = Math.Min(currentItems.Count, originalItems.Count);
                        var ids = new List<string>();
                        var namesToRestore = new List<string>();
                        for (int i = 0; i < itemCount; i++)
                        {
                            ids.Add(currentItems[i].Id);
                            namesToRestore.Add(originalItems[i].CurrentName);
                        }

                        // All restored names go to the gateway in one call, after the lists are
                        // built.
                        cutListGateway.RenameCutListItems(ids, namesToRestore);
                        userNotifier.ShowWarningMessage(Localization.Strings.Get(
                            "RenameCutList.Cancelled"));
                    });
                });

            ExecuteSafely(propertyPage.Show);
        }

        public void OnInsertCutListInfo()
        {
            var activeDocumentGateway = new SolidWorksActiveDocumentGateway(_swApp);
            var cutListGateway = new SolidWorksCutListGateway(_swApp);
            var builder = new CutListCustomPropertyBuilder();
            var useCase = new UseCase_Part_InsertCutListInfo(
                activeDocumentGateway,
                cutListGateway,
                builder);
            var userNotifier = new SolidWorksUserNotifier(_swApp);
            var insertedPartsGateway = new SolidWorksInsertedPartsGateway(_swApp);
            ExecuteSafely(() =>
            {
                // Out-of-date inserted parts only trigger a warning listing their names, one per
                // line; the insert still runs afterwards.
                IReadOnlyList<string> outOfDateNames = insertedPartsGateway.GetOutOfDateInsertedPartNames();
                if (outOfDateNames.Count > 0)
                {
                    string warning = Localization.Strings.Get("CutListInfo.OutOfContextWarning")
                        + "\n\n" + string.Join("\n", outOfDateNames);
                    userNotifier.ShowWarningMessage(warning);
                }

                // The inner try gives the use case its own failure message, while errors from the
                // out-of-date check reach the outer ExecuteSafely.
                try
                {
                    useCase.Execute();
                    userNotifier.ShowSuccessMessage(Localization.Strings.Get("CutListInfo.Success"));
                }
                catch (Exception)
                {
                    userNotifier.ShowMessage(Localization.Strings.Get("CutListInfo.Failed"));
                }
            });
        }

        /// <summary>
        /// The checks run in order and the first match wins: no document, not a part, in a sketch,
        /// then unsaved. Null means the rename may proceed.
        /// </summary>
        private static string? GetRenameBlockingMessage(ActiveDocumentInfo? document)
        {
            if (document == null)
            {
                return Localization.Strings.Get("Common.NoOpenDocument");
            }

            if (document.Type != DocumentType.Part)
            {
                return Localization.Strings.Get("Common.MustBePart");
            }

            if (document.IsInSketch)
            {
                return Localization.Strings.Get("Common.InSketch");
            }

            if (!document.IsSaved)
            {
                return Localization.Strings.Get("RenameCutList.SavePartFirst");
            }

            return null;
        }

        public void OnExportFlatPatterns()
        {
            var activeDocumentGateway = new SolidWorksActiveDocumentGateway(_swApp);
            var cutListGateway = new SolidWorksCutListGateway(_swApp);
            var fileSystemGateway = new SolidWorksFileSystemGateway();
            var userNotifier = new SolidWorksUserNotifier(_swApp);
            var useCase = new UseCase_Part_ExportFlatPatterns(
                activeDocumentGateway,
                cutListGateway,
                fileSystemGateway,
                userNotifier);

            // The first preview is taken from the cut list as it stands, before any cut-list info
            // is re-inserted.
            List<FlatPatternExportPreviewItem> initialItems = CollectPreviewItems(cutListGateway);

            var builder = new CutListCustomPropertyBuilder();
            var insertCutListInfoUseCase = new UseCase_Part_InsertCutListInfo(
                activeDocumentGateway,
                cutListGateway,
                builder);

            ActiveDocumentInfo? activeDocument = activeDocumentGateway.GetActiveDocument();
            string defaultFolderPath = activeDocument?.FolderPath ?? string.Empty;

            Func<IReadOnlyList<FlatPatternExportPreviewItem>> recalculateItemsFunc =
                () =>
                {
                    // If re-inserting cut-list info fails, the error is shown and the preview is
                    // still rebuilt from whatever state remains.
                    ExecuteSafely(insertCutListInfoUseCase.Execute);
                    return CollectPreviewItems(cutListGateway);
                };

            Action<ExportFlatPatternsOptions> exportAction = options =>
            {
                // Export errors are shown through ExecuteSafely and never reach the property page.
                ExecuteSafely(() => useCase.Execute(options));
            };

            var propertyPage = new ExportFlatPatternsPropertyPage(
                _swApp,
                initialItems,
                defaultFolderPath,
                recalculateItemsFunc,
                exportAction);

            ExecuteSafely(propertyPage.Show);
        }

        /// <summary>
        /// Only sheet-type cut-list items enter the preview; each item carries its current name and
        /// the two export names the gateway returns for false and for true.
        /// </summary>
        private static List<FlatPatternExportPreviewItem> CollectPreviewItems(ICutListGateway cutListGateway)
        {
            var items = new List<FlatPatternExportPreviewItem>();
            IReadOnlyList<CutListItemInfo> cutListItems = cutListGateway.GetCutListItems();

            for (int i = 0; i < cutListItems.Count; i++)
            {
                if (cutListItems[i].Type != CutListItemType.Sheet)
                {
                    continue;
                }

                string id = cutListItems[i].Id;
                items.Add(new FlatPatternExportPreviewItem(
                    cutListItems[i].CurrentName,
                    cutListGateway.GetExportName(id, false),
                    cutListGateway.GetExportName(id, true)));
            }

            return items;
        }

        public void OnOpenFileLocation()
        {
            var activeDocumentGateway = new SolidWorksActiveDocumentGateway(_swApp);
            var fileSystemGateway = new SolidWorksFileSystemGateway();
            var useCase = new UseCase_Part_OpenFileLocation(
                activeDocumentGateway,
                fileSystemGateway);

            ExecuteSafely(useCase.Execute);
        }

        public void OnShowFileInfo()
        {
            var activeDocumentGateway = new SolidWorksActiveDocumentGateway(_swApp);
            var fileSystemGateway = new SolidWorksFileSystemGateway();
            // The file-system gateway supplies the folder-opening action to the form, and the
            // SolidWorks main window handle is its owner.
            var useCase = new UseCase_Part_ShowFileInfo(activeDocumentGateway);

            ExecuteSafely(() =>
            {
                FileInfoForm.Show(
                    useCase.Execute(),
                    fileSystemGateway.OpenFolder,
                    SolidWorksMainWindow.GetHandle(_swApp));
            });
        }

        public void OnExportToIges()
        {
            var activeDocumentGateway = new SolidWorksActiveDocumentGateway(_swApp);
            var partExportGateway = new SolidWorksPartExportGateway(_swApp);
            var userNotifier = new SolidWorksUserNotifier(_swApp);

            var useCase = new UseCase_Part_ExportToIges(
                activeDocumentGateway,
                partExportGateway,
                userNotifier);

            ExecuteSafely(useCase.Execute);
        }

        /// <summary>
        /// Same guard as in the drawing handler: any exception becomes a localized unexpected-error
        /// message with the exception text.
        /// </summary>
        private void ExecuteSafely(System.Action execute)
        {
            try
            {
                execute();
            }
            catch (System.Exception ex)
            {
                var userNotifier = new SolidWorksUserNotifier(_swApp);
                userNotifier.ShowMessage(Localization.Strings.Format(
                    "Common.UnexpectedError", ex.Message));
            }
        }
    }
}
