/*
 * Immutable counts from a body-view creation run, plus the names of bodies that failed. A null
 * list becomes an empty list, so the failure list is never null.
 */
using System.Collections.Generic;

namespace LORLETIA.ProjectAssistant.Domain.Models
{
    public sealed class CreateBodyViewsResult
    {
        public int CutListBodiesFound { get; }
        public int ViewsCreated { get; }
        public IReadOnlyList<string> FailedBodyNames { get; }

        public CreateBodyViewsResult(
            int cutListBodiesFound,
            int viewsCreated,
            IReadOnlyList<string> failedBodyNames)
        {
            CutListBodiesFound = cutListBodiesFound;
            ViewsCreated = viewsCreated;
            FailedBodyNames = failedBodyNames ?? new List<string>();
        }
    }
}
