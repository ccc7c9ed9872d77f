/*
 * Standardizes the parts of the active, saved assembly according to options supplied by the
 * caller, then reports the outcome. Execute validates the options and the document. Only when
 * sub-assemblies are included does it count lightweight sub-assemblies and ask the user before
 * resolving them. The standardization gateway does the work, and the failures and processed count
 * in its result choose the message. Declining the prompt ends the run with a cancelled notice, and
 * StandardizeParts is never called.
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
    public sealed class UseCase_Assembly_StandardizeParts
    {
        private const int SuccessMessageSeconds = 5;

        private readonly IActiveDocumentGateway _activeDocumentGateway;
        private readonly IAssemblyStandardizationGateway _assemblyStandardizationGateway;
        private readonly IUserNotifier _userNotifier;

        private static string SuccessMessage { get { return Strings.Get("Standardize.Success"); } }
        private static string LightweightWarningMessage { get { return Strings.Get("Standardize.LightweightWarning"); } }
        private static string CancelledMessage { get { return Strings.Get("Standardize.Cancelled"); } }
        private static string NothingToDoMessage { get { return Strings.Get("Standardize.NothingToDo"); } }

        public UseCase_Assembly_StandardizeParts(
            IActiveDocumentGateway activeDocumentGateway,
            IAssemblyStandardizationGateway assemblyStandardizationGateway,
            IUserNotifier userNotifier)
        {
            if (activeDocumentGateway == null)
            {
                throw new ArgumentNullException("activeDocumentGateway");
            }

            if (assemblyStandardizationGateway == null)
            {
                throw new ArgumentNullException("assemblyStandardizationGateway");
            }

            if (userNotifier == null)
            {
                throw new ArgumentNullException("userNotifier");
            }

            _activeDocumentGateway = activeDocumentGateway;
            _assemblyStandardizationGateway = assemblyStandardizationGateway;
            _userNotifier = userNotifier;
        }

        public void Execute(PartStandardizationOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            ActiveDocumentInfo activeDocument = _activeDocumentGateway.GetActiveDocument();

            if (activeDocument == null)
            {
                throw new InvalidOperationException(Strings.Get("Common.NoActiveDocument"));
            }

            if (activeDocument.Type != DocumentType.Assembly)
            {
                throw new InvalidOperationException(Strings.Get("Common.MustBeAssembly"));
            }

            // Unlike the guards in the move and fix use cases, this one also requires the document
            // to be saved. All three guards throw a localized InvalidOperationException rather
            // than notifying.
            if (!activeDocument.IsSaved)
            {
                throw new InvalidOperationException(Strings.Get("Common.MustBeSaved"));
            }

            // The && short-circuits, so with IncludeSubAssemblies false the lightweight count and
            // the prompt are skipped entirely.
            if (options.IncludeSubAssemblies && !ResolveLightweightOrCancel())
            {
                return;
            }

            PartStandardizationResult result = _assemblyStandardizationGateway.StandardizeParts(options);

            // Failures are checked before the processed count, so any run with failures gets the
            // detailed warning whatever TotalProcessed is.
            if (result.Failures.Count > 0)
            {
                _userNotifier.ShowWarningMessage(BuildFailuresMessage(result));
                return;
            }

            // A run with no failures and nothing processed gets a warning, not the success note.
            if (result.TotalProcessed == 0)
            {
                _userNotifier.ShowWarningMessage(NothingToDoMessage);
                return;
            }

            _userNotifier.ShowTimedSuccessMessage(SuccessMessage, SuccessMessageSeconds);
        }

        /// <summary>
        /// Starts with a summary filled with the processed total and the failure count. Each
        /// failing part path then follows as a bullet, with its reason indented below.
        /// </summary>
        private static string BuildFailuresMessage(PartStandardizationResult result)
        {
            var lines = new List<string>();
            foreach (PartStandardizationFailure failure in result.Failures)
            {
                lines.Add("• " + failure.PartPath + Environment.NewLine + "   " + failure.Reason);
            }

            return Strings.Get("Standardize.SomeLeftOut") + Environment.NewLine + Environment.NewLine
                + Strings.Format("Standardize.Summary", result.TotalProcessed, result.Failures.Count)
                + Environment.NewLine + Environment.NewLine
                + string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Returns true when processing may continue. That happens when no lightweight
        /// sub-assemblies exist, in which case the user is not asked, or when the user confirmed
        /// and they were resolved first. A refusal shows the cancelled message and returns false.
        /// </summary>
        private bool ResolveLightweightOrCancel()
        {
            if (_assemblyStandardizationGateway.CountLightweightSubAssemblies() == 0)
            {
                return true;
            }

            if (!_userNotifier.Confirm(LightweightWarningMessage))
            {
                _userNotifier.ShowWarningMessage(CancelledMessage);
                return false;
            }

            _assemblyStandardizationGateway.ResolveLightweightComponents();
            return true;
        }
    }
}
