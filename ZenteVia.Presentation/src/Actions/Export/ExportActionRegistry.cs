using System.Collections.Concurrent;
using ZenteVia.Domain.Common;
using ZenteVia.Presentation.Messages;

namespace ZenteVia.Presentation.Actions.Export;

public sealed class ExportActionRegistry : IExportActionRegistry
{
    /// <summary>
    /// The shared instance is built on first use. Lazy's default mode builds it only once even when
    /// threads race.
    /// </summary>
    private static readonly Lazy<ExportActionRegistry> _defaultInstance = new(() => new ExportActionRegistry());

    public static ExportActionRegistry Instance => _defaultInstance.Value;

    private readonly ConcurrentDictionary<ExportFormat, IExportAction> _actions = new();

    public ExportActionRegistry(IEnumerable<IExportAction>? actions = null)
    {
        // Given actions are used when supplied; otherwise the actions in this assembly are found.
        foreach (var action in TypeDiscovery.ResolveOrDiscover(actions, typeof(ExportActionRegistry).Assembly))
            Register(action);
    }

    public void Register(IExportAction action)
    {
        ArgumentNullException.ThrowIfNull(action);
        // A second action for the same format replaces the first, so the last one registered wins.
        _actions[action.Format] = action;
    }

    public IExportAction GetStrategy(ExportFormat format)
    {
        if (_actions.TryGetValue(format, out var action))
            return action;
        // An unregistered format throws instead of returning null, so callers never get a missing
        // action.
        throw new NotSupportedException($"No export action registered for {format}");
    }
}
