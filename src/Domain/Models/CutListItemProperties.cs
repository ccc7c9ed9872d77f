/*
 * Holds the text values CutListCustomPropertyBuilder puts into property values. Every field,
 * including the numeric-looking dimensions and quantity, is a string and is inserted as given.
 */
namespace LORLETIA.ProjectAssistant.Domain.Models
{
    public sealed class CutListItemProperties
    {
        public string Thickness { get; }
        public string Width { get; }
        public string Length { get; }
        public string Quantity { get; }
        public string Material { get; }
        public string WeldmentProfileDescription { get; }
        /// <summary>
        /// Valor de material já resolvido.
        /// Vazio = usar o link dinâmico como fallback.
        /// </summary>
        public string GnMaterialResolvedValue { get; }

        public CutListItemProperties(
            string thickness,
            string width,
            string length,
            string quantity,
            string material,
            string weldmentProfileDescription,
            string gnMaterialResolvedValue)
        {
            // Null becomes empty, so the builder's concatenations never see null; a missing
            // thickness just leaves an empty segment, as in " x 1000 x 500".
            Thickness = thickness ?? string.Empty;
            Width = width ?? string.Empty;
            Length = length ?? string.Empty;
            Quantity = quantity ?? string.Empty;
            Material = material ?? string.Empty;
            WeldmentProfileDescription = weldmentProfileDescription ?? string.Empty;
            GnMaterialResolvedValue = gnMaterialResolvedValue ?? string.Empty;
        }
    }
}
