using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.Models;

namespace ZenteVia.Application.Services.Interfaces;

/// <summary>
/// Milling settings for the GRBL export, in mm and mm/min. A null options argument means these
/// defaults.
/// </summary>
public sealed record GrblExportOptions
{
    /// <summary>Height for rapid moves between cuts.</summary>
    public float SafeZ { get; init; } = 2f;

    /// <summary>Depth of the isolation cut along each trace.</summary>
    public float CutZ { get; init; } = -0.1f;

    /// <summary>Depth of the board outline cut.</summary>
    public float OutlineCutZ { get; init; } = -1.6f;

    public float FeedRate { get; init; } = 300f;
    public float PlungeRate { get; init; } = 100f;
    public int SpindleRpm { get; init; } = 10000;
}

public interface IGrblExportService
{
    string ExportToGrbl(
        float boardWidth, float boardHeight,
        IEnumerable<PCBComponent> components,
        IEnumerable<Trace> traces,
        IFootprintFactory footprintFactory,
        IBezierCurveService bezierService,
        GrblExportOptions? options = null,
        string? boardOutlinePath = null);

    Task<string> ExportToGrblAsync(
        float boardWidth, float boardHeight,
        IEnumerable<PCBComponent> components,
        IEnumerable<Trace> traces,
        IFootprintFactory footprintFactory,
        IBezierCurveService bezierService,
        GrblExportOptions? options = null,
        string? boardOutlinePath = null,
        CancellationToken ct = default);
}
