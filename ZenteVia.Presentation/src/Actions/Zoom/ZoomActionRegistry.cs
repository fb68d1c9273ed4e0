using System.Collections.Concurrent;
using ZenteVia.Domain.Common;
using ZenteVia.Presentation.Messages;

namespace ZenteVia.Presentation.Actions.Zoom;

public sealed class ZoomActionRegistry : IZoomActionRegistry
{
    /// <summary>
    /// The shared instance is built on first use. Lazy's default mode builds it only once even when
    /// threads race.
    /// </summary>
    private static readonly Lazy<ZoomActionRegistry> _defaultInstance = new(() => new ZoomActionRegistry());

    public static ZoomActionRegistry Instance => _defaultInstance.Value;

    private readonly ConcurrentDictionary<ZoomAction, IZoomAction> _actions = new();

    public ZoomActionRegistry(IEnumerable<IZoomAction>? actions = null)
    {
        // Given actions are used when supplied; otherwise the actions in this assembly are found.
        foreach (var action in TypeDiscovery.ResolveOrDiscover(actions, typeof(ZoomActionRegistry).Assembly))
            Register(action);
    }

    public void Register(IZoomAction action)
    {
        ArgumentNullException.ThrowIfNull(action);
        // A second action for the same step replaces the first, so the last one registered wins.
        _actions[action.Action] = action;
    }

    public IZoomAction GetStrategy(ZoomAction action)
    {
        if (_actions.TryGetValue(action, out var zoomAction))
            return zoomAction;
        // An unregistered step throws instead of returning null.
        throw new NotSupportedException($"No zoom action registered for {action}");
    }
}
