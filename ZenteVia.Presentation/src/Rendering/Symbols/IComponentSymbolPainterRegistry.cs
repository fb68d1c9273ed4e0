using ZenteVia.Domain.Models;

namespace ZenteVia.Presentation.Rendering.Symbols;

/// <summary>
/// Looks up the symbol painter for a component kind.
/// </summary>
public interface IComponentSymbolPainterRegistry
{
    void Register(IComponentSymbolPainter painter);

    IComponentSymbolPainter GetPainter(ComponentKind kind);
}
