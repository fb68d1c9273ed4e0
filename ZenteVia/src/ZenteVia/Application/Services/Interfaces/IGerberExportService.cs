/*
 * Defines the Gerber export contract: a synchronous Export that builds a GerberExportBundle from
 * board size, components, traces, footprint and Bezier services and an optional outline path, plus
 * a default ExportAsync that runs Export on the thread pool.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.Models;

namespace ZenteVia.Application.Services.Interfaces;

public interface IGerberExportService
{
    GerberExportBundle Export(
        float boardWidth, float boardHeight,
        IEnumerable<PCBComponent> components,
        IEnumerable<Trace> traces,
        IFootprintFactory footprintFactory,
        IBezierCurveService bezierService,
        string? boardOutlinePath = null);

    Task<GerberExportBundle> ExportAsync(
        float boardWidth, float boardHeight,
        IEnumerable<PCBComponent> components,
        IEnumerable<Trace> traces,
        IFootprintFactory footprintFactory,
        IBezierCurveService bezierService,
        string? boardOutlinePath = null,
        CancellationToken ct = default)
    {
        // Both sequences are materialized on the calling thread before Task.Run, so lazy or
        // caller-owned enumerables are read once here and not later from a worker thread.
        var componentArray = components.ToArray();
        var traceArray = traces.ToArray();
        // The token only stops the task from starting if it is already canceled; Export receives
        // no token, so a running export is not interrupted.
        return Task.Run(() => Export(boardWidth, boardHeight,
                componentArray,
                traceArray,
                footprintFactory, bezierService, boardOutlinePath), ct);
    }
}
