/*
 * Turns one cut-list item into an ordered list of custom property entries, choosing the set by
 * item type. Sheet items get seven entries: a dimension description, mass and item-name links,
 * material, quantity and two export names. Weldment items get five entries, with the profile
 * description used as the description. Any other type gets the same five names, each marked to
 * skip a currently linked property, with the material taken from a resolved value or a link built
 * from the part file name. The result only describes what to write; another component must apply
 * it.
 */
using System.Collections.Generic;
using LORLETIA.ProjectAssistant.Domain.Enums;
using LORLETIA.ProjectAssistant.Domain.Models;

namespace LORLETIA.ProjectAssistant.Domain.Services
{
    public sealed class CutListCustomPropertyBuilder
    {
        private const string PropertyName_Description = "CL-DESCRIPTION";
        private const string PropertyName_Mass = "CL-MASS";
        private const string PropertyName_ItemName = "CL-ITEM-NAME";
        private const string PropertyName_Material = "CL-MATERIAL";
        private const string PropertyName_Quantity = "CL-QUANTITY";
        private const string PropertyName_ExportName = "CL-EXPORT-NAME";
        private const string PropertyName_ExportNameWithQuantity = "CL-EXPORT-NAME-2";
        /// <summary>
        /// The quotation marks are part of the stored value, so the property holds the quoted text
        /// and not just the bare name.
        /// </summary>
        private const string LinkedValue_ItemName = "\"SW-CutListItemName\"";
        private const string LinkedValue_Mass = "\"SW-Mass\"";
        private const string SheetDescriptionSeparator = " x ";
        private const string SolidMaterialLinkFormat = "\"SW-Material@@@CutListItem@{0}\"";

        /// <summary>
        /// The expression body calls Localization.Strings.Get again on every access, so the prefix
        /// follows whatever that lookup returns at the time of the call.
        /// </summary>
        private static string SheetDescriptionPrefix =>
            Localization.Strings.Get("CutList.SheetDescriptionPrefix");

        /// <summary>
        /// properties must not be null, since every branch reads its fields. partFileName is only
        /// read in the final branch.
        /// </summary>
        public IReadOnlyList<CutListCustomProperty> BuildProperties(
            CutListItemType type,
            CutListItemProperties properties,
            string partFileName)
        {
            var result = new List<CutListCustomProperty>();

            if (type == CutListItemType.Sheet)
            {
                // With thickness "2", width "1000" and length "500" this gives the localized
                // prefix followed by "2 x 1000 x 500".
                string description = SheetDescriptionPrefix
                                   + properties.Thickness + SheetDescriptionSeparator
                                   + properties.Width + SheetDescriptionSeparator
                                   + properties.Length;

                result.Add(new CutListCustomProperty(
                    PropertyName_Description, description, overwriteExisting: true));
                result.Add(new CutListCustomProperty(
                    PropertyName_Mass, LinkedValue_Mass, overwriteExisting: true));
                result.Add(new CutListCustomProperty(
                    PropertyName_ItemName, LinkedValue_ItemName, overwriteExisting: true));
                result.Add(new CutListCustomProperty(
                    PropertyName_Material, properties.Material, overwriteExisting: true));
                result.Add(new CutListCustomProperty(
                    PropertyName_Quantity, properties.Quantity, overwriteExisting: true));
                // With material "S235" and thickness "2" this gives "\"SW-CutListItemName\"
                // (S235)(#2)".
                result.Add(new CutListCustomProperty(
                    PropertyName_ExportName,
                    "\"SW-CutListItemName\" ("
                    + properties.Material
                    + ")(#" + properties.Thickness + ")",
                    overwriteExisting: true));
                // Same as the previous name, but with the localized quantity abbreviation, a space
                // and the quantity placed first in the brackets.
                result.Add(new CutListCustomProperty(
                    PropertyName_ExportNameWithQuantity,
                    "\"SW-CutListItemName\" ("
                    + Localization.Strings.Get("CutList.QuantityAbbreviation") + " " + properties.Quantity
                    + ")(" + properties.Material + ")(#" + properties.Thickness + ")",
                    overwriteExisting: true));
            }
            else if (type == CutListItemType.Weldment)
            {
                result.Add(new CutListCustomProperty(
                    PropertyName_Description,
                    properties.WeldmentProfileDescription,
                    overwriteExisting: true));
                result.Add(new CutListCustomProperty(
                    PropertyName_Mass, LinkedValue_Mass, overwriteExisting: true));
                result.Add(new CutListCustomProperty(
                    PropertyName_ItemName, LinkedValue_ItemName, overwriteExisting: true));
                result.Add(new CutListCustomProperty(
                    PropertyName_Material, properties.Material, overwriteExisting: true));
                result.Add(new CutListCustomProperty(
                    PropertyName_Quantity, properties.Quantity, overwriteExisting: true));
            }
            else
            {
                // Material: usa o valor já resolvido, se houver.
                // Caso contrário usa o link dinâmico para o arquivo da peça.
                string materialValue = string.IsNullOrWhiteSpace(properties.GnMaterialResolvedValue)
                    ? string.Format(SolidMaterialLinkFormat, partFileName)
                    : properties.GnMaterialResolvedValue;
                // This is the only entry the builder creates with overwriteExisting set to false,
                // and its value is a single space.
                result.Add(new CutListCustomProperty(
                    PropertyName_Description, " ",
                    overwriteExisting: false, skipIfCurrentlyLinked: true));
                result.Add(new CutListCustomProperty(
                    PropertyName_Mass, LinkedValue_Mass,
                    overwriteExisting: true, skipIfCurrentlyLinked: true));
                result.Add(new CutListCustomProperty(
                    PropertyName_ItemName, LinkedValue_ItemName,
                    overwriteExisting: true, skipIfCurrentlyLinked: true));
                result.Add(new CutListCustomProperty(
                    PropertyName_Material, materialValue,
                    overwriteExisting: true, skipIfCurrentlyLinked: true));
                result.Add(new CutListCustomProperty(
                    PropertyName_Quantity, properties.Quantity,
                    overwriteExisting: true, skipIfCurrentlyLinked: true));
            }

            return result;
        }
    }
}
