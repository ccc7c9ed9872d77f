/*
 * Produces sequential, 1-based item names from a prefix and a count.
 */
using System;
using System.Collections.Generic;

namespace LORLETIA.ProjectAssistant.Domain.Services
{
    public sealed class CutListItemNameGenerator
    {
        public IReadOnlyList<string> Generate(int itemCount, string prefix)
        {
            // A count of 0 is allowed and returns an empty list; a negative count throws.
            if (itemCount < 0) throw new ArgumentOutOfRangeException(nameof(itemCount));
            // The prefix is checked but not trimmed, so " P" gives names like " P-1".
            if (string.IsNullOrWhiteSpace(prefix)) throw new ArgumentException("Prefix cannot be null or empty.", nameof(prefix));

            var result = new List<string>(itemCount);

            for (int i = 0; i < itemCount; i++)
            {
                // With prefix "P" and a count of 3 this gives "P-1", "P-2" and "P-3".
                result.Add($"{prefix}-{i + 1}");
            }

            return result;
        }
    }
}
