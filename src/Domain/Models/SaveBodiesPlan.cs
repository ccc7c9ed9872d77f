/*
 * Holds the outcome of planning a save-bodies step: either blocked with a message, or ready with a
 * component, a target folder and items. The private constructor forces callers to use the two
 * factories, which keep these two states apart.
 */
using System.Collections.Generic;

namespace LORLETIA.ProjectAssistant.Domain.Models
{
    public sealed class SaveBodiesPlan
    {
        /// <summary>Mensagem se o plano está bloqueado; null caso esteja válido.</summary>
        public string BlockingMessage { get; }
        public string ComponentName { get; }
        public string TargetFolderPath { get; }
        public IReadOnlyList<SaveBodiesPlanItem> Items { get; }

        private SaveBodiesPlan(string blockingMessage, string componentName, string targetFolderPath,
            IReadOnlyList<SaveBodiesPlanItem> items)
        {
            BlockingMessage = blockingMessage;
            ComponentName = componentName ?? string.Empty;
            TargetFolderPath = targetFolderPath ?? string.Empty;
            Items = items ?? new List<SaveBodiesPlanItem>();
        }

        /// <summary>
        /// A blocked plan has an empty name, an empty folder and an empty item list; passing null
        /// as the message gives a plan whose IsBlocked is false.
        /// </summary>
        public static SaveBodiesPlan Blocked(string message)
            => new SaveBodiesPlan(message, string.Empty, string.Empty, null);

        /// <summary>
        /// A ready plan stores a null message, which is what makes IsBlocked false; null items
        /// become an empty list.
        /// </summary>
        public static SaveBodiesPlan Ready(string componentName, string targetFolderPath,
            IReadOnlyList<SaveBodiesPlanItem> items)
            => new SaveBodiesPlan(null, componentName, targetFolderPath, items);

        public bool IsBlocked => BlockingMessage != null;
    }
}
