/*
 * Summarizes a design-rule check as a validity flag plus its violations, with counts grouped by
 * component id or by message.
 */
using ZenteVia.Domain.ValueObjects;
using System.Numerics;

namespace ZenteVia.Domain.Models;

public record DrcResult(
        bool IsValid,
        IReadOnlyList<DrcViolation> Violations)
{
    
    /// <summary>
    /// An id counts once for each time it appears across all violations.
    /// </summary>
    public Dictionary<string, int> GetViolationCountByComponent()
        => Violations
     .SelectMany(v => v.InvolvedComponentIds)
     .CountBy(id => id)
     .ToDictionary();

    public Dictionary<string, int> GetViolationCountByMessage()
        => Violations
     .CountBy(v => v.Message)
     .ToDictionary();
}
