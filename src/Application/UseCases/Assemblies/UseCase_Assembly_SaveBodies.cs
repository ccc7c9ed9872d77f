/*
 * Saves the bodies listed in the cut list of one selected part component as separate part files,
 * in two calls. Prepare checks the active document, the selection and the source part. It returns
 * either a blocked plan carrying a localized reason, or a ready plan with one item per cut-list
 * entry, each given a suggested file name not yet in use. Execute sends a list of plan items to
 * the save gateway and reports the outcome. Nothing is stored between the two calls, so the item
 * list passed to Execute is their only link.
 */
using System;
using System.Collections.Generic;
using LORLETIA.ProjectAssistant.Application;
using LORLETIA.ProjectAssistant.Domain.Enums;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Domain.Ports;
using Strings = LORLETIA.ProjectAssistant.Localization.Strings;

namespace LORLETIA.ProjectAssistant.Application.UseCases.Assemblies
{
    public sealed class UseCase_Assembly_SaveBodies
    {
        /// <summary>
        /// Suggested names are this prefix plus a counter, for example "Temporary Name 1". With
        /// PartExtension appended, each name is checked against existing files in the part's
        /// folder.
        /// </summary>
        private const string SuggestedNamePrefix = "Temporary Name ";
        private const string PartExtension = ".SLDPRT";
        private const int SuccessMessageSeconds = 5;

        private readonly IActiveDocumentGateway _activeDocumentGateway;
        private readonly ISaveBodiesGateway _saveBodiesGateway;
        private readonly IFileSystemGateway _fileSystemGateway;
        private readonly IUserNotifier _userNotifier;

        private static string SuccessMessage { get { return Strings.Get("SaveBodies.Success"); } }

        public UseCase_Assembly_SaveBodies(
            IActiveDocumentGateway activeDocumentGateway,
            ISaveBodiesGateway saveBodiesGateway,
            IFileSystemGateway fileSystemGateway,
            IUserNotifier userNotifier)
        {
            if (activeDocumentGateway == null)
            {
                throw new ArgumentNullException("activeDocumentGateway");
            }

            if (saveBodiesGateway == null)
            {
                throw new ArgumentNullException("saveBodiesGateway");
            }

            if (fileSystemGateway == null)
            {
                throw new ArgumentNullException("fileSystemGateway");
            }

            if (userNotifier == null)
            {
                throw new ArgumentNullException("userNotifier");
            }

            _activeDocumentGateway = activeDocumentGateway;
            _saveBodiesGateway = saveBodiesGateway;
            _fileSystemGateway = fileSystemGateway;
            _userNotifier = userNotifier;
        }

        /// <summary>
        /// Checks run in a fixed order and the first one that fails decides the blocked reason. The
        /// order is: an open document, assembly type, exactly one selected component, then a source
        /// that is not lightweight, has a part file path, has at least one solid body and has at
        /// least one cut-list entry.
        /// </summary>
        public SaveBodiesPlan Prepare()
        {
            ActiveDocumentInfo activeDocument = _activeDocumentGateway.GetActiveDocument();
            if (activeDocument == null)
            {
                return SaveBodiesPlan.Blocked(Strings.Get("Common.NoOpenDocument"));
            }

            if (activeDocument.Type != DocumentType.Assembly)
            {
                return SaveBodiesPlan.Blocked(Strings.Get("Common.MustBeAssembly"));
            }

            int selectedComponentCount = _saveBodiesGateway.GetSelectedComponentCount();

            if (selectedComponentCount == 0)
            {
                return SaveBodiesPlan.Blocked(Strings.Get("SaveBodies.SelectPart"));
            }

            if (selectedComponentCount > 1)
            {
                return SaveBodiesPlan.Blocked(Strings.Get("SaveBodies.SelectOnlyOne"));
            }

            SaveBodiesSource source = _saveBodiesGateway.GetSelectedComponentSource();

            if (source.IsLightweight)
            {
                return SaveBodiesPlan.Blocked(
                    Strings.Format("SaveBodies.Lightweight", source.ComponentName));
            }

            if (string.IsNullOrWhiteSpace(source.PartFilePath))
            {
                return SaveBodiesPlan.Blocked(
                    Strings.Format("SaveBodies.SavePartFirst", source.ComponentName));
            }

            if (source.SolidBodyCount == 0)
            {
                return SaveBodiesPlan.Blocked(
                    Strings.Format("SaveBodies.EmptyPart", source.ComponentName));
            }

            if (source.CutListEntries.Count == 0)
            {
                return SaveBodiesPlan.Blocked(
                    Strings.Format("SaveBodies.NoCutListFolders", source.ComponentName));
            }

            // Reached only when every check passes. The plan also carries the component name and
            // the part folder, the same folder where the suggested names were checked.
            IReadOnlyList<SaveBodiesPlanItem> items = BuildItems(source);
            return SaveBodiesPlan.Ready(source.ComponentName, source.PartFolderPath, items);
        }

        /// <summary>
        /// Prepare's checks are not repeated here. This method only rejects a null list and warns
        /// on an empty one without calling the gateway.
        /// </summary>
        public void Execute(IReadOnlyList<SaveBodiesPlanItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            if (items.Count == 0)
            {
                _userNotifier.ShowWarningMessage(Strings.Get("SaveBodies.NothingSelected"));
                return;
            }

            SaveBodiesResult result;

            // The text of an InvalidOperationException is shown as-is, while any other exception
            // is replaced by a generic localized message. The specific catch must come before the
            // general one, because C# rejects the reverse order.
            try
            {
                result = _saveBodiesGateway.SaveBodies(items);
            }
            catch (InvalidOperationException ex)
            {
                _userNotifier.ShowWarningMessage(ex.Message);
                return;
            }
            catch (Exception ex)
            {
                _userNotifier.ShowWarningMessage(BuildUnexpectedFailureMessage(ex));
                return;
            }

            NotifyResult(result);
        }

        /// <summary>
        /// Builds one item per cut-list entry, in the order the source lists them. All names come
        /// from one shared counter and set, so no two items in the plan get the same name.
        /// </summary>
        private IReadOnlyList<SaveBodiesPlanItem> BuildItems(SaveBodiesSource source)
        {
            List<SaveBodiesPlanItem> items = new List<SaveBodiesPlanItem>();
            // Names are compared ignoring case, so "temporary name 1" and "Temporary Name 1" count
            // as one.
            HashSet<string> usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            int nextSuffix = 1;

            foreach (SaveBodiesCutListEntry entry in source.CutListEntries)
            {
                string suggestedName = TakeNextAvailableName(source.PartFolderPath, usedNames, ref nextSuffix);
                items.Add(new SaveBodiesPlanItem(entry.FolderName, entry.BodyName, suggestedName));
            }

            return items;
        }

        /// <summary>
        /// Advances nextSuffix past every candidate it tries, whether or not that candidate is
        /// taken. Example: with "Temporary Name 1.SLDPRT" already in the folder, the first call
        /// tries 1, finds the file, returns "Temporary Name 2" and leaves nextSuffix at 3, so the
        /// next call starts at "Temporary Name 3".
        /// </summary>
        private string TakeNextAvailableName(string folderPath, HashSet<string> usedNames, ref int nextSuffix)
        {
            string candidate;
            do
            {
                candidate = SuggestedNamePrefix + nextSuffix;
                nextSuffix++;
            }
            while (usedNames.Contains(candidate)
                || _fileSystemGateway.FileExists(System.IO.Path.Combine(folderPath, candidate + PartExtension)));

            // Recorded so that a later call for the same plan cannot return this name again.
            usedNames.Add(candidate);
            return candidate;
        }

        /// <summary>
        /// The exception is not used. Every unexpected error produces the same two localized lines,
        /// separated by a blank line.
        /// </summary>
        private static string BuildUnexpectedFailureMessage(Exception ex)
        {
            return Strings.Get("SaveBodies.UnexpectedFailure") + Environment.NewLine + Environment.NewLine
                + Strings.Get("SaveBodies.CheckSourceFolder");
        }

        private void NotifyResult(SaveBodiesResult result)
        {
            // Any failure, even one among several successes, produces this warning instead of the
            // timed success note.
            if (result.Failures.Count > 0)
            {
                _userNotifier.ShowWarningMessage(BuildFailuresMessage(result));
                return;
            }

            _userNotifier.ShowTimedSuccessMessage(SuccessMessage, SuccessMessageSeconds);
        }

        private static string BuildFailuresMessage(SaveBodiesResult result)
        {
            var lines = new List<string>();
            foreach (SaveBodiesFailure failure in result.Failures)
            {
                // Each failure becomes a bullet with the part name, followed by its reason
                // indented on the next line.
                lines.Add("• " + failure.PartName + Environment.NewLine + "   " + failure.Reason);
            }

            // The summary template is filled with the created, requested and inserted counts, in
            // that order.
            return Strings.Get("SaveBodies.SomeLeftOut") + Environment.NewLine + Environment.NewLine
                + Strings.Format("SaveBodies.CreatedSummary", result.CreatedCount, result.RequestedCount, result.InsertedCount)
                + Environment.NewLine + Environment.NewLine
                + string.Join(Environment.NewLine, lines);
        }
    }
}
