/*
 * Writes custom properties onto every cut list item of the active saved part. Execute validates
 * the document and fetches the items. For each item it reads the item's properties from the
 * gateway and has CutListCustomPropertyBuilder turn them into a property list, using the item type
 * and a file name. It then writes that list back under the same item id. Nothing is returned and
 * no message is shown.
 */
using System;
using System.Collections.Generic;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Domain.Ports;
using LORLETIA.ProjectAssistant.Domain.Services;

namespace LORLETIA.ProjectAssistant.Application.UseCases.Parts
{
    public sealed class UseCase_Part_InsertCutListInfo
    {
        private readonly IActiveDocumentGateway _activeDocumentGateway;
        private readonly ICutListGateway _cutListGateway;
        private readonly CutListCustomPropertyBuilder _propertyBuilder;

        public UseCase_Part_InsertCutListInfo(
            IActiveDocumentGateway activeDocumentGateway,
            ICutListGateway cutListGateway,
            CutListCustomPropertyBuilder propertyBuilder)
        {
            if (activeDocumentGateway == null)
                throw new ArgumentNullException(nameof(activeDocumentGateway));
            if (cutListGateway == null)
                throw new ArgumentNullException(nameof(cutListGateway));
            if (propertyBuilder == null)
                throw new ArgumentNullException(nameof(propertyBuilder));

            _activeDocumentGateway = activeDocumentGateway;
            _cutListGateway = cutListGateway;
            _propertyBuilder = propertyBuilder;
        }

        public void Execute()
        {
            ActiveDocumentInfo document = _activeDocumentGateway.GetActiveDocument();
            if (document == null)
                throw new InvalidOperationException(Localization.Strings.Get("Common.NoActiveDocument"));

            if (document.Type != Domain.Enums.DocumentType.Part)
                throw new InvalidOperationException(Localization.Strings.Get("Common.MustBePart"));

            if (document.IsInSketch)
                throw new InvalidOperationException(Localization.Strings.Get("Common.InSketch"));

            if (!document.IsSaved)
                throw new InvalidOperationException(Localization.Strings.Get("Common.MustBeSaved"));

            IReadOnlyList<CutListItemInfo> items = _cutListGateway.GetCutListItems();
            // An empty cut list is treated as an error instead of a silent no-op.
            if (items.Count == 0)
                throw new InvalidOperationException(Localization.Strings.Get("Common.NoCutListItems"));

            // The builder receives the base name with .SLDPRT appended: part Frame gives
            // Frame.SLDPRT.
            string fileName = document.FileNameWithoutExtension + ".SLDPRT";

            // Items are read, built and written one at a time in list order. Nothing here undoes
            // writes to earlier items if a later call throws.
            for (int index = 0; index < items.Count; index++)
            {
                CutListItemInfo item = items[index];
                CutListItemProperties properties = _cutListGateway.GetItemProperties(item.Id);

                IReadOnlyList<CutListCustomProperty> customProperties = _propertyBuilder.BuildProperties(
                    item.Type,
                    properties,
                    fileName);

                _cutListGateway.SetCustomProperties(item.Id, customProperties);
            }
        }
    }
}
