/*
 * Renames every cut list item of the active saved part with names made from a prefix. Execute
 * validates the document and the item list, picks the prefix and asks CutListItemNameGenerator for
 * one name per item. It passes the ids and names together to the gateway, then shows a success
 * message.
 */
using System;
using System.Collections.Generic;
using LORLETIA.ProjectAssistant.Domain.Ports;
using LORLETIA.ProjectAssistant.Domain.Services;

namespace LORLETIA.ProjectAssistant.Application.UseCases.Parts
{
    public sealed class UseCase_Part_RenameCutListItems
    {
        private readonly IActiveDocumentGateway _activeDocumentGateway;
        private readonly ICutListGateway _cutListGateway;
        private readonly CutListItemNameGenerator _nameGenerator;
        private readonly IUserNotifier _userNotifier;

        public UseCase_Part_RenameCutListItems(
            IActiveDocumentGateway activeDocumentGateway,
            ICutListGateway cutListGateway,
            CutListItemNameGenerator nameGenerator,
            IUserNotifier userNotifier)
        {
            if (activeDocumentGateway == null)
                throw new ArgumentNullException(nameof(activeDocumentGateway));
            if (cutListGateway == null)
                throw new ArgumentNullException(nameof(cutListGateway));
            if (nameGenerator == null)
                throw new ArgumentNullException(nameof(nameGenerator));
            if (userNotifier == null)
                throw new ArgumentNullException(nameof(userNotifier));

            _activeDocumentGateway = activeDocumentGateway;
            _cutListGateway = cutListGateway;
            _nameGenerator = nameGenerator;
            _userNotifier = userNotifier;
        }

        public void Execute(string customPrefix)
        {
            var document = _activeDocumentGateway.GetActiveDocument();
            if (document == null)
                throw new InvalidOperationException(Localization.Strings.Get("Common.NoActiveDocument"));

            if (document.Type != Domain.Enums.DocumentType.Part)
                throw new InvalidOperationException(Localization.Strings.Get("Common.MustBePart"));

            if (document.IsInSketch)
                throw new InvalidOperationException(Localization.Strings.Get("Common.InSketch"));

            if (!document.IsSaved)
                throw new InvalidOperationException(Localization.Strings.Get("Common.MustBeSaved"));

            var items = _cutListGateway.GetCutListItems();
            if (items.Count == 0)
                throw new InvalidOperationException(Localization.Strings.Get("Common.NoCutListItems"));

            // A null, empty or whitespace prefix falls back to the part's base name, so an input
            // of three spaces on part Frame uses Frame.
            var prefix = string.IsNullOrWhiteSpace(customPrefix)
                ? document.FileNameWithoutExtension
                : customPrefix;
            // The generator is asked for items.Count names, so that the names can line up with the
            // ids by position.
            var newNames = _nameGenerator.Generate(items.Count, prefix);

            // Ids are copied in the same order as the items, which pairs the i-th id with the i-th
            // generated name in the rename call.
            var ids = new List<string>();
            for (int i = 0; i < items.Count; i++)
            {
                ids.Add(items[i].Id);
            }

            _cutListGateway.RenameCutListItems(ids, newNames);
            // The success message follows a rename call that returned without throwing; this
            // method does not check how many items were actually renamed.
            _userNotifier.ShowSuccessMessage(Localization.Strings.Get("RenameCutList.Success"));
        }
    }
}
