/*
 * Immutable totals for a save-bodies run, showing how many parts were requested, created and
 * inserted, plus the failures. A null failure list becomes empty, and the three counts are stored
 * without being compared.
 */
using System.Collections.Generic;

namespace LORLETIA.ProjectAssistant.Domain.Models
{
    public sealed class SaveBodiesResult
    {
        public int RequestedCount { get; }
        public int CreatedCount { get; }
        public int InsertedCount { get; }
        public IReadOnlyList<SaveBodiesFailure> Failures { get; }

        public SaveBodiesResult(int requestedCount, int createdCount, int insertedCount,
            IReadOnlyList<SaveBodiesFailure> failures)
        {
            RequestedCount = requestedCount;
            CreatedCount = createdCount;
            InsertedCount = insertedCount;
            Failures = failures ?? new List<SaveBodiesFailure>();
        }
    }
}
