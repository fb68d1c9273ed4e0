using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.Models;

namespace ZenteVia.Application.Services.Interfaces;

/// <summary>
/// Exports the board as SVG text. Only ExportToSvg has to be implemented, because the async
/// overload below has a default body that calls it.
/// </summary>
public interface ISvgExportService
{
    string ExportToSvg(
        float boardWidth, float boardHeight,
        IEnumerable<PCBComponent> components,
        IEnumerable<Trace> traces,
        IFootprintFactory footprintFactory,
        IBezierCurveService bezierService,
        string? boardOutlinePath = null);

    Task<string> ExportToSvgAsync(
        float boardWidth, float boardHeight,
        IEnumerable<PCBComponent> components,
        IEnumerable<Trace> traces,
        IFootprintFactory footprintFactory,
        IBezierCurveService bezierService,
        string? boardOutlinePath = null,
        CancellationToken ct = default)
    {
        // As in IGerberExportService.ExportAsync: the sequences are copied on the caller's thread,
        // then the export runs in the background.
        var componentArray = components.ToArray();
        var traceArray = traces.ToArray();
        // The token is only checked before the task starts. Once ExportToSvg is running,
        // cancelling does not stop it.
        return Task.Run(() => ExportToSvg(boardWidth, boardHeight,
                componentArray,
                traceArray,
                footprintFactory, bezierService, boardOutlinePath), ct);
    }
}
