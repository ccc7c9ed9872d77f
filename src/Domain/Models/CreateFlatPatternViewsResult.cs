/*
 * Immutable counts from a flat-pattern view creation run, plus the names of failed bodies. A null
 * list becomes an empty list, so callers can enumerate the failures without checking for null.
 */
using System.Collections.Generic;

namespace LORLETIA.ProjectAssistant.Domain.Models
{
    public sealed class CreateFlatPatternViewsResult
    {
        public int SheetMetalBodiesFound { get; }
        public int ViewsCreated { get; }
        public IReadOnlyList<string> FailedBodyNames { get; }

        public CreateFlatPatternViewsResult(
            int sheetMetalBodiesFound,
            int viewsCreated,
            IReadOnlyList<string> failedBodyNames)
        {
            SheetMetalBodiesFound = sheetMetalBodiesFound;
            ViewsCreated = viewsCreated;
            FailedBodyNames = failedBodyNames ?? new List<string>();
        }
    }
}
