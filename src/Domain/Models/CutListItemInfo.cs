/*
 * Immutable identity of a cut-list item: its id, its current name and its type, with null strings
 * stored as empty.
 */
using System;
using LORLETIA.ProjectAssistant.Domain.Enums;

namespace LORLETIA.ProjectAssistant.Domain.Models
{
    public sealed class CutListItemInfo
    {
        public string Id { get; }
        public string CurrentName { get; }
        public CutListItemType Type { get; }

        public CutListItemInfo(string id, string currentName, CutListItemType type)
        {
            Id = id ?? string.Empty;
            CurrentName = currentName ?? string.Empty;
            Type = type;
        }
    }
}
