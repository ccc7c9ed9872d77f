/*
 * Moves the component selected in the active assembly to the origin and confirms with a short
 * success message. Dependencies are null-checked once in the constructor. Execute first requires
 * an open assembly, then asks the component gateway to move the selection, and reports success
 * only after that call returns.
 */
using System;
using LORLETIA.ProjectAssistant.Application;
using LORLETIA.ProjectAssistant.Domain.Enums;
using LORLETIA.ProjectAssistant.Domain.Ports;
using Strings = LORLETIA.ProjectAssistant.Localization.Strings;

namespace LORLETIA.ProjectAssistant.Application.UseCases.Assemblies
{
    public sealed class UseCase_Assembly_MoveComponentToOrigin
    {
        /// <summary>
        /// The success message stays visible for two seconds.
        /// </summary>
        private const int SuccessMessageSeconds = 2;

        private readonly IActiveDocumentGateway _activeDocumentGateway;
        private readonly IAssemblyComponentGateway _assemblyComponentGateway;
        private readonly IUserNotifier _userNotifier;

        /// <summary>
        /// Resolved through Strings at each use rather than cached, so a language change takes
        /// effect on the next run.
        /// </summary>
        private static string SuccessMessage { get { return Strings.Get("Assembly.MoveToOrigin.Success"); } }

        public UseCase_Assembly_MoveComponentToOrigin(
            IActiveDocumentGateway activeDocumentGateway,
            IAssemblyComponentGateway assemblyComponentGateway,
            IUserNotifier userNotifier)
        {
            if (activeDocumentGateway == null)
            {
                throw new ArgumentNullException("activeDocumentGateway");
            }

            if (assemblyComponentGateway == null)
            {
                throw new ArgumentNullException("assemblyComponentGateway");
            }

            if (userNotifier == null)
            {
                throw new ArgumentNullException("userNotifier");
            }

            _activeDocumentGateway = activeDocumentGateway;
            _assemblyComponentGateway = assemblyComponentGateway;
            _userNotifier = userNotifier;
        }

        public void Execute()
        {
            // A null result means no document is open. This check and the type check below throw
            // InvalidOperationException carrying localized text for the caller to show.
            Domain.Models.ActiveDocumentInfo activeDocument = _activeDocumentGateway.GetActiveDocument();

            if (activeDocument == null)
            {
                throw new InvalidOperationException(Strings.Get("Common.NoActiveDocument"));
            }

            if (activeDocument.Type != DocumentType.Assembly)
            {
                throw new InvalidOperationException(Strings.Get("Common.MustBeAssembly"));
            }

            // If this call throws, the success message below is skipped and the exception
            // propagates unchanged.
            _assemblyComponentGateway.MoveSelectedComponentToOrigin();

            _userNotifier.ShowTimedSuccessMessage(SuccessMessage, SuccessMessageSeconds);
        }
    }
}
