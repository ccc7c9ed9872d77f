/*
 * Exports flat patterns of the active part's sheet items into a folder chosen from the user's
 * options, then reports the outcome. Execute checks that the document is a saved part that is not
 * in a sketch, resolves the target folder and makes sure it exists. It then calls the cut list
 * gateway with the file-name and format flags. NotifyResult turns the returned counts into a
 * warning or a timed success message. Each failed check is thrown as an InvalidOperationException
 * with localized text.
 */
using System;
using System.IO;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Domain.Ports;

namespace LORLETIA.ProjectAssistant.Application.UseCases.Parts
{
    public sealed class UseCase_Part_ExportFlatPatterns
    {
        private const int SuccessMessageSeconds = 5;

        private readonly IActiveDocumentGateway _activeDocumentGateway;
        private readonly ICutListGateway _cutListGateway;
        private readonly IFileSystemGateway _fileSystemGateway;
        private readonly IUserNotifier _userNotifier;

        /// <summary>
        /// Public so other code can build the same subfolder path; like the message properties
        /// below, it reads the localized string on every access.
        /// </summary>
        public static string ExportSubFolderName => Localization.Strings.Get("FlatPatterns.SubFolderName");
        private static string SuccessMessage => Localization.Strings.Get("FlatPatterns.Success");
        private static string NoSheetItemsMessage => Localization.Strings.Get("FlatPatterns.NoSheetItems");
        private static string ExportFailureHintMessage => Localization.Strings.Get("FlatPatterns.FailureHint");

        public UseCase_Part_ExportFlatPatterns(
            IActiveDocumentGateway activeDocumentGateway,
            ICutListGateway cutListGateway,
            IFileSystemGateway fileSystemGateway,
            IUserNotifier userNotifier)
        {
            if (activeDocumentGateway == null)
                throw new ArgumentNullException(nameof(activeDocumentGateway));
            if (cutListGateway == null)
                throw new ArgumentNullException(nameof(cutListGateway));
            if (fileSystemGateway == null)
                throw new ArgumentNullException(nameof(fileSystemGateway));
            if (userNotifier == null)
                throw new ArgumentNullException(nameof(userNotifier));

            _activeDocumentGateway = activeDocumentGateway;
            _cutListGateway = cutListGateway;
            _fileSystemGateway = fileSystemGateway;
            _userNotifier = userNotifier;
        }

        /// <summary>
        /// Throws ArgumentNullException for null options and InvalidOperationException for each
        /// failed document check, before any folder is touched.
        /// </summary>
        public void Execute(ExportFlatPatternsOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            ActiveDocumentInfo document = _activeDocumentGateway.GetActiveDocument();
            if (document == null)
                throw new InvalidOperationException(Localization.Strings.Get("Common.NoActiveDocument"));

            if (document.Type != Domain.Enums.DocumentType.Part)
                throw new InvalidOperationException(Localization.Strings.Get("Common.MustBePart"));

            if (document.IsInSketch)
                throw new InvalidOperationException(Localization.Strings.Get("Common.InSketch"));

            if (!document.IsSaved)
                throw new InvalidOperationException(Localization.Strings.Get("Common.MustBeSaved"));

            // A custom folder takes priority over the separate-folder flag; when neither is set,
            // files go next to the part. For a part in folder F with ExportToSeparateFolder on,
            // the target is F combined with the localized subfolder name.
            string exportFolderPath;
            if (options.ExportToCustomFolder)
            {
                // A blank or whitespace custom path is rejected rather than falling back to the
                // part's folder.
                if (string.IsNullOrWhiteSpace(options.CustomFolderPath))
                    throw new InvalidOperationException(Localization.Strings.Get("FlatPatterns.SelectCustomFolder"));

                exportFolderPath = options.CustomFolderPath;
            }
            else
            {
                exportFolderPath = options.ExportToSeparateFolder
                    ? Path.Combine(document.FolderPath, ExportSubFolderName)
                    : document.FolderPath;
            }

            // The folder is created before export, so the gateway receives an existing path,
            // including in the subfolder case.
            _fileSystemGateway.EnsureFolderExists(exportFolderPath);

            FlatPatternExportResult exportResult = _cutListGateway.ExportFlatPatterns(
                exportFolderPath,
                options.IncludeQuantityInFileName,
                options.ExportAsDwg,
                options.ExportAsDxf);

            NotifyResult(exportResult, exportFolderPath);
        }

        /// <summary>
        /// Checks run from nothing found, to nothing exported, to some exported, so each case gets
        /// its own message. For example, 8 sheet items with 5 exported gives the partial warning
        /// with 5 and 8, the folder path and the failure hint. An exported count at or above the
        /// found count reaches success.
        /// </summary>
        private void NotifyResult(FlatPatternExportResult result, string exportFolderPath)
        {
            if (result.SheetItemsFound == 0)
            {
                _userNotifier.ShowWarningMessage(NoSheetItemsMessage);
                return;
            }

            if (result.ExportedCount == 0)
            {
                _userNotifier.ShowWarningMessage(
                    Localization.Strings.Format("FlatPatterns.NoneExported", result.SheetItemsFound) + "\n"
                    + exportFolderPath + "\n\n"
                    + ExportFailureHintMessage);
                return;
            }

            if (result.ExportedCount < result.SheetItemsFound)
            {
                _userNotifier.ShowWarningMessage(
                    Localization.Strings.Format("FlatPatterns.Partial", result.ExportedCount, result.SheetItemsFound) + "\n"
                    + exportFolderPath + "\n\n"
                    + Localization.Strings.Get("FlatPatterns.OthersFailed") + " " + ExportFailureHintMessage);
                return;
            }

            _userNotifier.ShowTimedSuccessMessage(SuccessMessage, SuccessMessageSeconds);
        }
    }
}
