using ZenteVia.Domain.Constants;
using ZenteVia.Domain.Models;

namespace ZenteVia.Application.Services.Interfaces;

public interface IDesignRuleCheckService
{
    /// <summary>
    /// traceClearance feeds the trace-to-trace and trace-to-pad checks; the width and component
    /// checks use fixed limits.
    /// </summary>
    Task<DrcResult> RunCheckAsync(
        IReadOnlyList<PCBComponent> components,
        IReadOnlyList<Trace> traces,
        float traceClearance = PcbDefaults.MinClearanceMm,
        CancellationToken ct = default);

    DrcResult RunCheck(
        IReadOnlyList<PCBComponent> components,
        IReadOnlyList<Trace> traces,
        float traceClearance = PcbDefaults.MinClearanceMm);
}
